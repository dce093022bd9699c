/*
 * Checks config loading and saving, output naming, variable and registry expansion, the items
 * editor's moves and the crash log, using the shared view model from the test base.
 */
using LogTool.Model;
using LogTool.Model.InputEx;
using LogTool.Model.OutputItemEx;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xunit;

namespace LogTool.Tests
{
    public class ConfigTests : RunFolderTest
    {
        [Fact]
        public void ShippedConfigsLoadAsTheirClassesAndSurviveSaveThenLoad()
        {
            // Snapshots every file in Configs and restores it in finally, because the passes save
            // over them.
            var files = Directory.GetFiles("Configs").ToDictionary(f => f, File.ReadAllText);
            try
            {
                // Pass 0 checks the shipped files; pass 1 checks the same after save then load.
                for (int pass = 0; pass < 2; pass++)
                {
                    var inputs = ViewModel.InputConfig.Inputs.Cast<InputItem>().ToList();
                    // CheckBox and ReadOnly entries must come back as their Ex classes; a
                    // Description entry stays a plain InputItem.
                    Assert.IsType<CheckBoxEx>(inputs.Single(i => i.Type == InputType.CheckBox));
                    Assert.IsType<ReadOnlyEx>(inputs.Single(i => i.Type == InputType.ReadOnly));
                    Assert.Contains(inputs, i => i.Type == InputType.Description && i.GetType() == typeof(InputItem));
                    var outputs = ViewModel.OutputConfig.Outputs.Cast<OutputItem>().ToList();
                    // Sorted name lists match only when each OutputType appears exactly once.
                    Assert.Equal(Enum.GetNames(typeof(OutputType)).OrderBy(n => n), outputs.Select(o => o.Type.ToString()).OrderBy(n => n));
                    Assert.Equal(@"%SystemRoot%\explorer.exe", outputs.OfType<TargetFileEx>().Single().FilePath);
                    Assert.True(outputs.OfType<CopyLogEx>().Single(o => o.Type == OutputType.CopyFolder).CanDelete);
                    Assert.Equal("Application", outputs.OfType<SystemLogEx>().Single().LogName);
                    Assert.Equal("Log", ViewModel.CommonConfig.PrefixName);

                    ViewModel.SaveInputConfig(ViewModel.InputConfig);
                    ViewModel.SaveOutputConfig(ViewModel.OutputConfig);
                    ViewModel.SaveCommonConfig(ViewModel.CommonConfig);
                    ViewModel.LoadInputConfig();
                    ViewModel.LoadOutputConfig();
                    ViewModel.LoadCommonConfig();
                }
            }
            finally
            {
                foreach (var file in files)
                {
                    File.WriteAllText(file.Key, file.Value);
                }
            }
        }

        [Fact]
        public void OutputNameJoinsPrefixAndNamedValuesWithoutPathCharacters()
        {
            // Worked case: prefix "Log"; only Email and Simple are picked; "a/b:c" becomes "a b
            // c"; Problem and Processes are left out; a year and five two-digit parts follow.
            ViewModel.CommonConfig.PrefixName = "Log";
            ViewModel.CommonConfig.CompressFileNames = "Email,Simple";
            ViewModel.InputConfig.Inputs = new ObservableCollection<dynamic>
            {
                new InputItem { Name = "Email", Value = "a/b:c" },
                new InputItem { Name = "Problem", Value = "slow" },
            };
            ViewModel.OutputConfig.Outputs = new ObservableCollection<dynamic>
            {
                new OutputItem { Name = "Simple", Result = "Unix 5" },
                new OutputItem { Name = "Processes", Result = "12 processes" },
            };
            Assert.Matches(@"^Log_a b c_Unix 5_\d{4}(_\d\d){5}$", ViewModel.GetOutputName());

            // With no prefix and no matching names, only the timestamp remains.
            ViewModel.CommonConfig.PrefixName = null;
            ViewModel.CommonConfig.CompressFileNames = "Nothing";
            Assert.Matches(@"^\d{4}(_\d\d){5}$", ViewModel.GetOutputName());
        }

        [Fact]
        public void ExpandEnvironmentVariablesReadsVariablesAndRegistry()
        {
            Environment.SetEnvironmentVariable("LOGTOOL_TEST_DIR", "/var/logs");
            Assert.Equal("/var/logs/app", MainViewModel.ExpandEnvironmentVariables("%LOGTOOL_TEST_DIR%/app"));

            // The <HKEY_CURRENT_USER:subkey<value>> form is replaced by that registry value.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\LogToolTests"))
            {
                key.SetValue("Dir", "/opt/app");
            }
            try
            {
                Assert.Equal("/opt/app/logs", MainViewModel.ExpandEnvironmentVariables(@"<HKEY_CURRENT_USER:Software\LogToolTests<Dir>>/logs"));
                // A missing registry value makes the whole result null.
                Assert.Null(MainViewModel.ExpandEnvironmentVariables(@"<HKEY_CURRENT_USER:Software\LogToolTests<Missing>>/logs"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\LogToolTests");
            }
        }

        [Fact]
        public void ItemsEditorMovesAndDeletesAtBothEnds()
        {
            var a = new InputItem { Name = "a" };
            var b = new InputItem { Name = "b" };
            var c = new InputItem { Name = "c" };
            var editor = new ItemsConfigViewModel<InputType>(new object[] { a, b, c }, typeof(InputType));

            // Up on the first and Down on the last change nothing.
            editor.UpCommand.Execute(a);
            editor.DownCommand.Execute(c);
            Assert.Equal(new object[] { a, b, c }, editor.Models);
            // Up on c gives a, c, b; Down on a then gives c, a, b.
            editor.UpCommand.Execute(c);
            editor.DownCommand.Execute(a);
            Assert.Equal(new object[] { c, a, b }, editor.Models);
            // Deleting the first and the last leaves a alone.
            editor.DeleteCommand.Execute(c);
            editor.DeleteCommand.Execute(b);
            Assert.Equal(new object[] { a }, editor.Models);
        }

        [Fact]
        public void CrashLogAppends()
        {
            // The unique marker tells this run's lines apart from older content; finding both
            // lines shows the second write appended.
            var marker = Guid.NewGuid().ToString();
            LogHelper.WriteLog(marker + " first");
            LogHelper.WriteLog(marker + " second");
            var text = File.ReadAllText(LogHelper.LogPath);
            Assert.Contains(marker + " first", text);
            Assert.Contains(marker + " second", text);
        }
    }
}
