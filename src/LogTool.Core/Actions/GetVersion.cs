/*
 * Returns the FileVersion of the file named by TargetFileEx.FilePath after variable expansion, or
 * a not-found message quoting the unexpanded path; this action writes no file.
 */
using LogTool.Model;
using LogTool.Model.OutputItemEx;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;

namespace LogTool.Actions
{
    /// <summary>
    /// Returns the FileVersion of the file that TargetFileEx names.
    /// </summary>
    [Export("GetVersion", typeof(IAction))]
    public class GetVersion : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            var filePath = ((TargetFileEx)item).FilePath;
            var path = MainViewModel.ExpandEnvironmentVariables(filePath);
            if (!File.Exists(path))
            {
                return $"file {filePath} not found";
            }
            Report($"Reading the version of {path}...");
            return FileVersionInfo.GetVersionInfo(path).FileVersion;
        }
    }
}
