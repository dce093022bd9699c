/*
 * Copies one file, named by CopyLogEx.Parameter after variable expansion, into the run folder
 * under the entry's name with the source's extension, overwriting an earlier copy.
 */
using LogTool.Model;
using LogTool.Model.OutputItemEx;
using System.ComponentModel.Composition;
using System.IO;

namespace LogTool.Actions
{
    /// <summary>
    /// Copies the file that CopyLogEx names into the run folder, keeping its extension.
    /// </summary>
    [Export("CopyFile", typeof(IAction))]
    public class CopyFile : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            var parameter = ((CopyLogEx)item).Parameter;
            var path = MainViewModel.ExpandEnvironmentVariables(parameter);
            // A null expansion also lands here, since File.Exists returns false for null; the
            // message quotes the unexpanded parameter.
            if (!File.Exists(path))
            {
                return $"file {parameter} not found";
            }
            Report($"Copying {path}...");
            File.Copy(path, GetTargetPath(item, Path.GetExtension(path)), true);
            return "copied";
        }
    }
}
