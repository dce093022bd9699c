/*
 * Dumps each entry of the event log named by SystemLogEx.LogName as a tab-separated line of time,
 * type, source and message to the entry's text file, and returns the entry count.
 */
using LogTool.Model;
using LogTool.Model.OutputItemEx;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Text;

namespace LogTool.Actions
{
    /// <summary>
    /// Writes every entry of the event log that SystemLogEx names.
    /// </summary>
    [Export("GetSystemLog", typeof(IAction))]
    public class GetSystemLog : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            var logName = ((SystemLogEx)item).LogName;
            // The empty name is checked before Exists; a missing log gives a result message
            // instead of an exception.
            if (string.IsNullOrEmpty(logName) || !EventLog.Exists(logName))
            {
                return $"log {logName} not found";
            }
            Report($"Reading event log {logName}...");
            var builder = new StringBuilder();
            using (var eventLog = new EventLog(logName))
            {
                foreach (EventLogEntry entry in eventLog.Entries)
                {
                    builder.AppendLine($"{entry.TimeGenerated:yyyy-MM-dd HH:mm:ss}\t{entry.EntryType}\t{entry.Source}\t{entry.Message}");
                }
                WriteFile(item, builder.ToString());
                // Returned inside the using block, while the log is open; the count is read from
                // Entries again.
                return $"{eventLog.Entries.Count} entries";
            }
        }
    }
}
