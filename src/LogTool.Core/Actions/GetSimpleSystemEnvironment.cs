using LogTool.Model;
using System;
using System.ComponentModel.Composition;

namespace LogTool.Actions
{
    /// <summary>
    /// Returns one line about the system; it writes no file.
    /// </summary>
    [Export("GetSimpleSystemEnvironment", typeof(IAction))]
    public class GetSimpleSystemEnvironment : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            return $"{Environment.OSVersion} 64bit:{Environment.Is64BitOperatingSystem} {Environment.MachineName}";
        }
    }
}
