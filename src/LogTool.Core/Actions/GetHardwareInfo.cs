/*
 * Writes the processor count and identifier, then one tab-separated line per ready drive with
 * name, format, total bytes and free bytes, to the entry's text file, and returns both counts.
 */
using LogTool.Model;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;

namespace LogTool.Actions
{
    /// <summary>
    /// Writes the processors and each ready drive with its format, total and free bytes.
    /// </summary>
    [Export("GetHardwareInfo", typeof(IAction))]
    public class GetHardwareInfo : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            Report("Reading hardware...");
            var builder = new StringBuilder();
            builder.AppendLine($"ProcessorCount: {Environment.ProcessorCount}");
            builder.AppendLine($"ProcessorIdentifier: {Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")}");
            // Drives that are not ready are dropped because reading their format or sizes throws;
            // the returned drive count counts only ready drives.
            var drives = DriveInfo.GetDrives().Where(d => d.IsReady).ToList();
            foreach (var drive in drives)
            {
                builder.AppendLine($"{drive.Name}\t{drive.DriveFormat}\t{drive.TotalSize}\t{drive.AvailableFreeSpace}");
            }
            WriteFile(item, builder.ToString());
            return $"{Environment.ProcessorCount} processors, {drives.Count} drives";
        }
    }
}
