/*
 * Runs each action through the shared test base and checks both its returned result and the file
 * it leaves in RunFolder, plus the missing-source results and the private Compress step.
 */
using Ionic.Zip;
using LogTool.Model;
using LogTool.Model.OutputItemEx;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LogTool.Tests
{
    public class ActionTests : RunFolderTest
    {
        /// <summary>
        /// The name may hold a subfolder, as in "Logs/old/b.txt".
        /// </summary>
        private string ReadOutput(string name)
        {
            return File.ReadAllText(Path.Combine(RunFolder, name));
        }

        [Fact]
        public void GetSystemLogWritesTheLogsEntries()
        {
            // Points the event log store at a folder under Root, so the test can create its own
            // source and log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
            EventLog.CreateEventSource("LogToolTestSource", "LogToolTestLog");
            EventLog.WriteEntry("LogToolTestSource", "disk almost full", EventLogEntryType.Warning);

            // The slash in "Event/log" is expected to become a space in the file name "Event
            // log.txt".
            var result = Execute(new SystemLogEx { Name = "Event/log", Type = OutputType.GetSystemLog, LogName = "LogToolTestLog" });

            Assert.Equal("1 entries", result);
            Assert.Matches(@"Warning\tLogToolTestSource\tdisk almost full", ReadOutput("Event log.txt"));
            // A non-empty Messages shows that Report reached the progress callback.
            Assert.NotEmpty(Messages);
        }

        [Fact]
        public void GetSystemEnvironmentWritesTheVariables()
        {
            // Set in this process, so GetEnvironmentVariables lists it.
            Environment.SetEnvironmentVariable("LOGTOOL_TEST_VALUE", "42");

            Execute(new OutputItem { Name = "Environment", Type = OutputType.GetSystemEnvironment });

            var text = ReadOutput("Environment.txt");
            Assert.Contains($"MachineName: {Environment.MachineName}", text);
            Assert.Contains("LOGTOOL_TEST_VALUE=42", text);
        }

        [Fact]
        public void GetSimpleSystemEnvironmentReturnsOneLineAndWritesNoFile()
        {
            var result = Execute(new OutputItem { Name = "Simple", Type = OutputType.GetSimpleSystemEnvironment });

            Assert.Contains(Environment.MachineName, result);
            // This action never calls GetTargetPath, and only that creates the run folder, so the
            // folder must not exist.
            Assert.False(Directory.Exists(RunFolder));
        }

        [Fact]
        public void GetProcessInformationListsThisProcess()
        {
            var result = Execute(new OutputItem { Name = "Processes", Type = OutputType.GetProcessInformation });

            Assert.EndsWith(" processes", result);
            // (?m) makes ^ match at each line start; the test's own process id must begin a line,
            // followed by a tab.
            Assert.Matches($@"(?m)^{Process.GetCurrentProcess().Id}\t", ReadOutput("Processes.txt"));
        }

        [Fact]
        public void GetHardwareInfoWritesProcessorsAndDrives()
        {
            var result = Execute(new OutputItem { Name = "Hardware", Type = OutputType.GetHardwareInfo });

            Assert.StartsWith($"{Environment.ProcessorCount} processors", result);
            // Expects a ready drive named "/" with a format word and two byte counts.
            Assert.Matches(@"(?m)^/\t\w+\t\d+\t\d+", ReadOutput("Hardware.txt"));
        }

        [Fact]
        public void GetVersionReadsTheFileVersion()
        {
            // The %VAR% in FilePath below expands to the folder of the loaded Newtonsoft.Json
            // assembly.
            Environment.SetEnvironmentVariable("LOGTOOL_TEST_BIN", Path.GetDirectoryName(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location));

            var result = Execute(new TargetFileEx { Name = "Json", Type = OutputType.GetVersion, FilePath = "%LOGTOOL_TEST_BIN%/Newtonsoft.Json.dll" });

            Assert.Equal("13.0.3.27908", result);
        }

        [Fact]
        public void CopyFileCopiesUnderTheEntrysName()
        {
            var source = Write("app.log", "started");

            var result = Execute(new CopyLogEx { Name = "App", Type = OutputType.CopyFile, Parameter = source });

            Assert.Equal("copied", result);
            // The copy takes the entry's name with the source's extension.
            Assert.Equal("started", ReadOutput("App.log"));
        }

        [Fact]
        public void CopyFolderCopiesEverythingBelowIt()
        {
            Write("logs/a.txt", "a");
            Write("logs/old/b.txt", "b");

            // One file sits in a nested folder, so the copy must recreate "old" beneath "Logs";
            // the result counts files, not folders.
            var result = Execute(new CopyLogEx { Name = "Logs", Type = OutputType.CopyFolder, Parameter = Path.Combine(Root, "logs") });

            Assert.Equal("2 files copied", result);
            Assert.Equal("a", ReadOutput("Logs/a.txt"));
            Assert.Equal("b", ReadOutput("Logs/old/b.txt"));
        }

        [Fact]
        public void MissingSourcesGiveResultsThatSaySo()
        {
            var missing = Path.Combine(Root, "missing");
            // Redirects the event log store so Exists checks a log that does not exist there.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));

            // Each message quotes the parameter as given; it holds no variables here, so it equals
            // missing.
            Assert.Equal($"file {missing} not found", Execute(new CopyLogEx { Name = "File", Type = OutputType.CopyFile, Parameter = missing }));
            Assert.Equal($"folder {missing} not found", Execute(new CopyLogEx { Name = "Folder", Type = OutputType.CopyFolder, Parameter = missing }));
            Assert.Equal($"file {missing} not found", Execute(new TargetFileEx { Name = "Version", Type = OutputType.GetVersion, FilePath = missing }));
            Assert.Equal("log NoSuchLog not found", Execute(new SystemLogEx { Name = "Log", Type = OutputType.GetSystemLog, LogName = "NoSuchLog" }));
        }

        [Fact]
        public void CompressZipsTheRunFolderWithThePassword()
        {
            // Compress is private and reached through CallPrivate; the run folder is prepared by
            // hand with one file.
            Directory.CreateDirectory(RunFolder);
            File.WriteAllText(Path.Combine(RunFolder, "Readme.txt"), "Email:a@b.c");
            ViewModel.CommonConfig.ZipPassword = "secret";

            var zipPath = (string)CallPrivate("Compress");

            // The zip lands in SavePath and the run folder is removed after zipping.
            Assert.Equal(ViewModel.CommonConfig.SavePath, Path.GetDirectoryName(zipPath));
            Assert.False(Directory.Exists(RunFolder));
            using (var zip = ZipFile.Read(zipPath))
            using (var stream = new MemoryStream())
            {
                // The entry is encrypted and only extracts to its text with ZipPassword.
                Assert.True(zip["Readme.txt"].UsesEncryption);
                zip["Readme.txt"].ExtractWithPassword(stream, "secret");
                Assert.Equal("Email:a@b.c", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
        }
    }
}
