using LogTool.Model;
using System;
using System.IO;

namespace LogTool.Actions
{
    /// <summary>
    /// What every output action shares: the progress callback and the file named after the entry
    /// in the current run folder.
    /// </summary>
    public abstract class ActionBase : IAction
    {
        private Action<string> updateMessage;

        public void UpdateMessage(Action<string> updateMessage)
        {
            this.updateMessage = updateMessage;
        }

        public abstract string Execute(OutputItem item);

        protected void Report(string message)
        {
            updateMessage?.Invoke(message);
        }

        /// <summary>
        /// The run folder is created here, because Output creates it only after the actions ran.
        /// </summary>
        protected static string GetTargetPath(OutputItem item, string extension)
        {
            var savePath = MainViewModel.ShareInstance.GetCurrentSavePath();
            Directory.CreateDirectory(savePath);
            return Path.Combine(savePath, MainViewModel.FilterPath(item.Name) + extension);
        }

        protected static void WriteFile(OutputItem item, string text)
        {
            File.WriteAllText(GetTargetPath(item, ".txt"), text);
        }
    }
}
