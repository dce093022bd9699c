using LogTool.Model;
using System;

namespace LogTool.Actions
{
    /// <summary>
    /// One output step, exported under its OutputType's name.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Hands the action the callback that shows its progress text.
        /// </summary>
        void UpdateMessage(Action<string> updateMessage);

        /// <summary>
        /// Collects into the run folder and returns the short result written to Readme.txt.
        /// </summary>
        string Execute(OutputItem item);
    }
}
