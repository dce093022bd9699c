/*
 * Checks that the view model's private DeleteLog, reached by reflection, stops a configured
 * running process, reports a failed service stop, deletes outputs flagged CanDelete but keeps the
 * rest, and logs each outcome to err.txt in the working directory.
 */
using LogTool.Model;
using LogTool.Model.OutputItemEx;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LogTool.Tests
{
    public class DeleteLogTests : RunFolderTest
    {
        [Fact]
        public void DeleteLogStopsProcessesReportsServicesAndDeletesWhatMayBeDeleted()
        {
            var deletableFile = Write("app.log", "a");
            var deletableFolder = Path.GetDirectoryName(Write("logs/b.log", "b"));
            var keptFile = Write("keep.log", "c");
            // The random eight-character name, also used for the copy of /bin/sleep, makes the
            // process that DeleteLog must stop unique, so no other process is hit.
            var name = "lt" + Guid.NewGuid().ToString("N").Substring(0, 8);
            File.Copy("/bin/sleep", Path.Combine(Root, name));
            var process = Process.Start(Path.Combine(Root, name), "300");
            ViewModel.CommonConfig.StopProcessNames = name + ".exe";
            ViewModel.CommonConfig.StopServiceNames = "LogToolNoSuchService";
            ViewModel.OutputConfig.Outputs = new ObservableCollection<dynamic>
            {
                new CopyLogEx { Name = "File", Type = OutputType.CopyFile, Parameter = deletableFile, CanDelete = true },
                new CopyLogEx { Name = "Folder", Type = OutputType.CopyFolder, Parameter = deletableFolder, CanDelete = true },
                new CopyLogEx { Name = "Kept", Type = OutputType.CopyFile, Parameter = keptFile },
            };

            CallPrivate("DeleteLog");

            Assert.False(File.Exists(deletableFile));
            Assert.False(Directory.Exists(deletableFolder));
            Assert.True(File.Exists(keptFile));
            Assert.True(process.HasExited);
            var report = File.ReadAllText("err.txt");
            // err.txt sits outside Root, so Dispose would leave it; removing it keeps a later run
            // from reading an old report.
            File.Delete("err.txt");
            Assert.Contains($"stop process {name}.exe success", report);
            // The service does not exist, so the report is expected to show an exception type
            // rather than success.
            Assert.Matches(@"stop services System\.\w+Exception", report);
            Assert.DoesNotContain("LogToolNoSuchService success", report);
            Assert.Contains($"Delete file {deletableFile} success", report);
            Assert.Contains($"Delete folder {deletableFolder} success", report);
            Assert.DoesNotContain(keptFile, report);
        }
    }
}
