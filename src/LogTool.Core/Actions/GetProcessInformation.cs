/*
 * Lists every running process as a tab-separated line of id, name and working set to the entry's
 * text file, and returns how many were listed.
 */
using LogTool.Model;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Text;

namespace LogTool.Actions
{
    /// <summary>
    /// Writes a line per running process: id, name and working set in bytes.
    /// </summary>
    [Export("GetProcessInformation", typeof(IAction))]
    public class GetProcessInformation : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            Report("Reading processes...");
            var builder = new StringBuilder();
            // The array is kept so the returned count matches the number of lines written.
            var processes = Process.GetProcesses();
            foreach (var process in processes)
            {
                builder.AppendLine($"{process.Id}\t{process.ProcessName}\t{process.WorkingSet64}");
            }
            WriteFile(item, builder.ToString());
            return $"{processes.Length} processes";
        }
    }
}
