using LogTool.Actions;
using LogTool.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogTool.Tests
{
    /// <summary>
    /// The MainViewModel that the windows use, with its configs loaded afresh, saving under a
    /// temporary folder, and the run folder's name set as Output sets it before the actions run.
    /// </summary>
    public abstract class RunFolderTest : IDisposable
    {
        protected readonly MainViewModel ViewModel = MainViewModel.ShareInstance;
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "LogToolTests", Guid.NewGuid().ToString("N"));
        protected readonly List<string> Messages = new List<string>();

        protected RunFolderTest()
        {
            ViewModel.LoadInputConfig();
            ViewModel.LoadOutputConfig();
            ViewModel.LoadCommonConfig();
            Directory.CreateDirectory(Root);
            ViewModel.CommonConfig.SavePath = Path.Combine(Root, "save");
            SetPrivate("currentDirName", ViewModel.GetOutputName());
        }

        protected string RunFolder => ViewModel.GetCurrentSavePath();

        protected void SetPrivate(string field, object value)
        {
            typeof(MainViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ViewModel, value);
        }

        protected object CallPrivate(string method)
        {
            return typeof(MainViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ViewModel, null);
        }

        /// <summary>
        /// Resolves and runs the action as Output does.
        /// </summary>
        protected string Execute(OutputItem item)
        {
            var action = MainViewModel.Container.GetExportedValue<IAction>(item.Type.ToString());
            action.UpdateMessage(Messages.Add);
            return action.Execute(item);
        }

        /// <summary>
        /// A relative path is taken below Root; an absolute one as it is.
        /// </summary>
        protected string Write(string relativePath, string text)
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public virtual void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
