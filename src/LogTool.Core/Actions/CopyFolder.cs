/*
 * Mirrors the folder tree named by CopyLogEx.Parameter into a subfolder of the run folder named
 * after the entry: every subfolder is created first, then every file is copied to the same
 * relative place, overwriting.
 */
using LogTool.Model;
using LogTool.Model.OutputItemEx;
using System.ComponentModel.Composition;
using System.IO;

namespace LogTool.Actions
{
    /// <summary>
    /// Copies the folder that CopyLogEx names, with everything below it, into the run folder.
    /// </summary>
    [Export("CopyFolder", typeof(IAction))]
    public class CopyFolder : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            var parameter = ((CopyLogEx)item).Parameter;
            var path = MainViewModel.ExpandEnvironmentVariables(parameter);
            if (!Directory.Exists(path))
            {
                return $"folder {parameter} not found";
            }
            Report($"Copying {path}...");
            // Full path with no trailing separator, so Substring(path.Length) keeps the leading
            // separator of each relative part: "/x/logs" and "/x/logs/old/b.txt" give
            // "/old/b.txt", appended to target.
            path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            var target = GetTargetPath(item, string.Empty);
            Directory.CreateDirectory(target);
            // Creating all folders first, empty ones included, lets each File.Copy below write
            // into a place that exists.
            foreach (var folder in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(target + folder.Substring(path.Length));
            }
            var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                File.Copy(file, target + file.Substring(path.Length), true);
            }
            return $"{files.Length} files copied";
        }
    }
}
