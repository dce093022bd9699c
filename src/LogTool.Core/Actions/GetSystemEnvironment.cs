/*
 * Writes a header of runtime and machine facts, a blank line, then each environment variable of
 * this process as NAME=value to the entry's text file, and returns the variable count.
 */
using LogTool.Model;
using System;
using System.Collections;
using System.ComponentModel.Composition;
using System.Text;

namespace LogTool.Actions
{
    /// <summary>
    /// Writes the system's description and every environment variable.
    /// </summary>
    [Export("GetSystemEnvironment", typeof(IAction))]
    public class GetSystemEnvironment : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            Report("Reading the environment...");
            var builder = new StringBuilder();
            builder.AppendLine($"OSVersion: {Environment.OSVersion}");
            builder.AppendLine($"MachineName: {Environment.MachineName}");
            builder.AppendLine($"UserName: {Environment.UserName}");
            builder.AppendLine($"Is64BitOperatingSystem: {Environment.Is64BitOperatingSystem}");
            builder.AppendLine($"Is64BitProcess: {Environment.Is64BitProcess}");
            builder.AppendLine($"CLRVersion: {Environment.Version}");
            builder.AppendLine($"ProcessorCount: {Environment.ProcessorCount}");
            builder.AppendLine();
            // The variables come as an unordered dictionary, so their line order is not fixed;
            // they are read from this process, so a variable set in it earlier is included.
            var variables = Environment.GetEnvironmentVariables();
            foreach (DictionaryEntry variable in variables)
            {
                builder.AppendLine($"{variable.Key}={variable.Value}");
            }
            WriteFile(item, builder.ToString());
            return $"{variables.Count} variables";
        }
    }
}
