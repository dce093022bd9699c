/*
 * Checks the cleaner service and GetCleanerScanData against a category db written before each
 * test, whose three top-level categories each watch a folder under Folders for a file pattern.
 */
using LogTool.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LogTool.Tests
{
    /// <summary>
    /// The cleaner library reads its db once per process, so every test here shares one db whose
    /// categories point at fixed folders; each test makes the files it needs in them.
    /// </summary>
    public class CleanerTests : RunFolderTest
    {
        /// <summary>
        /// Temp root holding every category's folder; recreated empty by each test.
        /// </summary>
        private static readonly string Folders = Path.Combine(Path.GetTempPath(), "LogToolCleaner");
        /// <summary>
        /// Fixed db location under common application data that the cleaner library reads.
        /// </summary>
        private static readonly string DbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Ixtelin\IxtelinCortex\CortexCleanDB.db");

        public CleanerTests()
        {
            // Removes files left by an earlier test so scans see only this test's files.
            if (Directory.Exists(Folders))
            {
                Directory.Delete(Folders, true);
            }
            // Header line, then tab-separated id, parent id, name, folder and pattern; parent 0
            // makes the categories top-level, so GetCategoryAsync("0") returns them, e.g. category
            // 1 "Logs" matches *.log under Folders/logs.
            File.WriteAllText(DbPath, $"# id, parent id, name, folder, pattern\n1\t0\tLogs\t{Folders}/logs\t*.log\n2\t0\tDumps\t{Folders}/dumps\t*.dmp\n3\t0\tEmpty\t{Folders}/empty\t*.tmp\n");
            // Initialises after the db is written so the library reads these categories.
            CleanerService.InitlizeAsync().Wait();
        }

        /// <summary>
        /// Writes size copies of 'x' and returns the path; the tests expect that count as the
        /// file's size.
        /// </summary>
        private string Make(string name, int size)
        {
            return Write(Path.Combine(Folders, name), new string('x', size));
        }

        /// <summary>
        /// Materialises the page starting at start, with at most count files.
        /// </summary>
        private static async Task<List<CleanerSDKWrapper.HuntedFileInfo>> Trash(string id, int start, int count)
        {
            return (await CleanerService.GetTrashAsync(id, start, count)).ToList();
        }

        [Fact]
        public void GetCleanerScanDataWritesEachCategoryWithItsFiles()
        {
            // Logs: 5 + 3 = 8 bytes in two files, the nested one included; keep.txt misses *.log.
            // Dumps: 4 bytes. Empty: nothing. Total 3 files, 12 bytes.
            var log = Make("logs/a.log", 5);
            var nested = Make("logs/old/b.log", 3);
            Make("logs/keep.txt", 7);
            var dump = Make("dumps/c.dmp", 4);
            Directory.CreateDirectory(Path.Combine(Folders, "empty"));

            var result = Execute(new OutputItem { Name = "Cleaner", Type = OutputType.GetCleanerScanData });

            Assert.Equal("3 files, 12 bytes", result);
            var text = File.ReadAllText(Path.Combine(RunFolder, "Cleaner.txt"));
            Assert.Contains("Logs (1): 2 files, 8 bytes", text);
            Assert.Contains("Dumps (2): 1 files, 4 bytes", text);
            Assert.Contains("Empty (3): 0 files, 0 bytes", text);
            Assert.Contains($"\t{log}\t5", text);
            Assert.Contains($"\t{nested}\t3", text);
            Assert.Contains($"\t{dump}\t4", text);
            Assert.DoesNotContain("keep.txt", text);
            // A "Scanning" message shows ProgressChanged reached Report during the scan.
            Assert.Contains(Messages, m => m.StartsWith("Scanning "));
        }

        [Fact]
        public async Task GetTrashAsyncAnswersASliceOfTheScannedFiles()
        {
            Make("logs/a.log", 1);
            Make("logs/b.log", 2);
            Make("logs/c.log", 3);
            await CleanerService.StartScanAsync(new List<string> { "1" });

            var all = await Trash("1", 0, 10);
            // Start 1 skips the first scanned file; start 3 below equals the count, so that page
            // is empty.
            var slice = await Trash("1", 1, 10);

            Assert.Equal(3, all.Count);
            Assert.Equal(all.Skip(1).Select(f => f.Path), slice.Select(f => f.Path));
            Assert.All(all, f => Assert.Equal(new FileInfo(f.Path).Length, f.SIZE));
            // CID is the id of the category that found the file.
            Assert.All(all, f => Assert.Equal("1", f.CID));
            Assert.Empty(await Trash("1", 3, 10));
        }

        [Fact]
        public async Task StartCleanDeletesTheScannedFilesOfItsCategories()
        {
            var log = Make("logs/a.log", 1);
            var dump = Make("dumps/c.dmp", 1);
            var other = Make("logs/keep.txt", 1);
            // Both categories are scanned but only category 1 is cleaned, so the dump stays;
            // keep.txt never matched a pattern.
            await CleanerService.StartScanAsync(new List<string> { "1", "2" });

            await CleanerService.StartCleanAsync(new List<string> { "1" });

            Assert.False(File.Exists(log));
            Assert.True(File.Exists(dump));
            Assert.True(File.Exists(other));
            var categories = await CleanerService.GetCategoryAsync("0");
            // After cleaning, category 1's count drops to 0 while category 2 keeps 1.
            Assert.Equal(0, categories.Single(c => c.ID == "1").COUNT);
            Assert.Equal(1, categories.Single(c => c.ID == "2").COUNT);
        }

        [Fact]
        public async Task TestScanListsTheFilterAndTestDeleteRemovesThem()
        {
            var first = Make("test/a.dmp", 1);
            var second = Make("test/deep/b.dmp", 1);
            var other = Make("test/c.txt", 1);

            // Scans a folder with a pattern outside the db; nested matches count, and results are
            // sorted before comparing.
            var found = await CleanerService.TestScan(Path.Combine(Folders, "test"), "*.dmp", "");

            Assert.Equal(new[] { first, second }, found.OrderBy(p => p));
            // The test expects TestDelete to remove exactly the files that the TestScan before it
            // found.
            Assert.Equal(CleanerSDKWrapper.FILECLEANER_OK, await CleanerService.TestDelete());
            Assert.False(File.Exists(first));
            Assert.False(File.Exists(second));
            Assert.True(File.Exists(other));
        }

        /// <summary>
        /// Removes the db and the folders after each test.
        /// </summary>
        public override void Dispose()
        {
            File.Delete(DbPath);
            Directory.Delete(Folders, true);
            base.Dispose();
        }
    }
}
