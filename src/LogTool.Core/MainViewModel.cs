/*
 * Loads three JSON configs (inputs, outputs, common settings), then runs a collection pass that
 * writes each input value and the result of a MEF-exported IAction for each output item into
 * Readme.txt inside a per-run folder, optionally zips that folder, and opens Explorer on the
 * result. DeleteLogCommand takes a second path: it stops configured processes and services, then
 * deletes the files and folders named by CopyFile and CopyFolder items. Output sets
 * currentDirName, and GetCurrentSavePath and Compress read it, so the run folder is only known
 * after Output has named it. Every configured path passes through ExpandEnvironmentVariables,
 * which can pull a registry value into the path. Progress is published through IsBusy,
 * TotalProcess, CurrentProcess, Message and SubMessage.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Ionic.Zip;
using LogTool.Actions;
using LogTool.Model;
using LogTool.Model.InputEx;
using LogTool.Model.OutputItemEx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;


namespace LogTool
{
    public class MainViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The initializer runs the constructor, which also assigns ShareInstance, builds Container
        /// and loads the configs from disk during type initialization. Any later new MainViewModel
        /// replaces both ShareInstance and Container.
        /// </summary>
        public static MainViewModel ShareInstance { get; set; } = new MainViewModel();

        /// <summary>
        /// Set by the constructor. Output resolves each IAction export from it by contract name,
        /// and that name is the output item's Type text. It has no initializer: one would run after
        /// ShareInstance's, whose constructor sets it, and set it back to null.
        /// </summary>
        public static CompositionContainer Container;

        /// <summary>
        /// Folder name of the current run, set by Output from GetOutputName before the output items
        /// execute. It is null until then, and Path.Combine in GetCurrentSavePath throws
        /// ArgumentNullException on a null part.
        /// </summary>
        private string currentDirName;

        /// <summary>
        /// These relative paths resolve against the process's current directory, not the
        /// executable's folder.
        /// </summary>
        private const string inputSavePath = "Configs/inputConfig.json";
        private const string outputSavePath = "Configs/outputConfig.json";
        private const string commonSavePath = "Configs/commonConfig.json";


        /// <summary>
        /// Replaced only through LoadInputConfig, because the setter is private.
        /// </summary>
        private InputConfig _InputConfig = new InputConfig();

        public InputConfig InputConfig
        {
            get { return _InputConfig; }
            private set
            {
                _InputConfig = value;
                RaisePropertyChanged(() => InputConfig);
            }
        }

        private OutputConfig _OutputConfig = new OutputConfig();

        public OutputConfig OutputConfig
        {
            get { return _OutputConfig; }
            set
            {
                _OutputConfig = value;
                RaisePropertyChanged(() => OutputConfig);
            }
        }

        private CommonConfig _CommonConfig = new CommonConfig();

        public CommonConfig CommonConfig
        {
            get { return _CommonConfig; }
            set
            {
                _CommonConfig = value;
                RaisePropertyChanged(() => CommonConfig);
            }
        }

        /// <summary>
        /// Output returns at once while this is true, and DeleteLogCommand's can-execute check
        /// reads it. Whichever thread does the work sets it.
        /// </summary>
        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Count of steps in the current run. Output uses inputs plus outputs, so 3 inputs and 5
        /// outputs give 8. DeleteLog uses the number of CopyFile and CopyFolder items.
        /// </summary>
        private double _TotalProcess;
        public double TotalProcess
        {
            get { return _TotalProcess; }
            set
            {
                _TotalProcess = value;
                RaisePropertyChanged(() => TotalProcess);
            }
        }
        private double _CurrentProcess;
        public double CurrentProcess
        {
            get { return _CurrentProcess; }
            set
            {
                _CurrentProcess = value;
                RaisePropertyChanged(() => CurrentProcess);
            }
        }

        /// <summary>
        /// The <see cref="Message" /> property's name.
        /// </summary>
        public const string MessagePropertyName = "Message";

        private string message = null;

        /// <summary>
        /// Sets and gets the Message property.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                // Equal text raises no PropertyChanged, so repeating the same status does not
                // refresh bindings.
                if (message == value)
                {
                    return;
                }
                message = value;
                RaisePropertyChanged(MessagePropertyName);
            }
        }

        public const string SubMessagePropertyName = "SubMessage";

        private string _subMessage;

        public string SubMessage
        {
            get { return _subMessage; }
            set
            {
                if (_subMessage == value)
                {
                    return;
                }
                _subMessage = value;
                RaisePropertyChanged(SubMessagePropertyName);
            }
        }
        private string _version = string.Empty;

        public string Version
        {
            get { return _version; }
            set
            {
                if (_version == value)
                {
                    return;
                }
                _version = value;
                RaisePropertyChanged("Version");
            }
        }
        #endregion

        #region Construct
        /// <summary>
        /// The order matters: Container must exist before Output resolves actions, and the configs
        /// must be loaded before any command reads InputConfig, OutputConfig or CommonConfig.
        /// </summary>
        public MainViewModel()
        {
            ShareInstance = this;

            var catalog = new AggregateCatalog();

            var mainAssembly = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            catalog.Catalogs.Add(mainAssembly);


            Container = new CompositionContainer(catalog);

            // Applies the catalog built from this assembly to this instance, using the same
            // container that Output later queries for IAction exports.
            Container.ComposeParts(this);

            LoadInputConfig();
            LoadOutputConfig();
            LoadCommonConfig();
            // Builds a display string of two spaces, a "v" and the executing assembly's version.
            Version = $"  v{Assembly.GetExecutingAssembly().GetName().Version}";
        }

        #endregion

        #region LoadConfig
        /// <summary>
        /// The loop treats each deserialized element of Inputs as a JSON object, so GetInputObj can
        /// read its Type and re-read its text as a concrete item class. The list is rebuilt in the
        /// same order.
        /// </summary>
        internal void LoadInputConfig()
        {
            InputConfig = JsonHelper.Deserialize<InputConfig>(inputSavePath);
            if (InputConfig != null && InputConfig.Inputs != null)
            {
                ObservableCollection<object> temp = new ObservableCollection<object>();
                foreach (var item in InputConfig.Inputs)
                {
                    temp.Add(GetInputObj(item));
                }
                InputConfig.Inputs = temp;
            }
            // If deserialization yields null, an empty config is substituted, so later code can
            // read InputConfig without a null check.
            if (InputConfig == null)
            {
                InputConfig = new InputConfig();
            }
        }
        internal void SaveInputConfig(InputConfig config)
        {
            JsonHelper.Serialize(inputSavePath, config);
        }
        /// <summary>
        /// Does the same for outputs as LoadInputConfig does for inputs, with GetOutputObj choosing
        /// each element's class.
        /// </summary>
        internal void LoadOutputConfig()
        {
            OutputConfig = JsonHelper.Deserialize<OutputConfig>(outputSavePath);
            if (OutputConfig != null && OutputConfig.Outputs != null)
            {
                ObservableCollection<object> temp = new ObservableCollection<object>();
                foreach (var item in OutputConfig.Outputs)
                {
                    temp.Add(GetOutputObj(item));

                }
                OutputConfig.Outputs = temp;
            }
            if (OutputConfig == null)
            {
                OutputConfig = new OutputConfig();
            }
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException when Type is not an InputType name, and that failure
        /// stops the whole load. A parsed type with no case here yields a null entry in the list.
        /// </summary>
        private object GetInputObj(dynamic item)
        {
            var type = (InputType)Enum.Parse(typeof(InputType), item.Type.ToString());
            string str = item.ToString();
            switch (type)
            {
                case InputType.TextBox:
                    {

                        return JsonConvert.DeserializeObject<InputItem>(str);
                    }
                case InputType.CheckBox:
                    {
                        return JsonConvert.DeserializeObject<CheckBoxEx>(str);
                    }

                // A Description item uses the same class as a TextBox item.
                case InputType.Description:
                    {
                        return JsonConvert.DeserializeObject<InputItem>(str);
                    }
                case InputType.ReadOnly:
                    {
                        return JsonConvert.DeserializeObject<ReadOnlyEx>(str);
                    }
                default:
                    return null;
            }
        }
        /// <summary>
        /// The chosen class matters later: DeleteLog acts only on items that are CopyLogEx, so only
        /// CopyFile and CopyFolder entries created here can ever be deleted.
        /// </summary>
        private object GetOutputObj(dynamic item)
        {
            var type = (OutputType)Enum.Parse(typeof(OutputType), item.Type.ToString());
            string str = item.ToString();

            switch (type)
            {
                case OutputType.GetSystemLog:
                    {

                        return JsonConvert.DeserializeObject<SystemLogEx>(str);
                    }
                // These five output types carry no extra settings and share the plain OutputItem
                // class.
                case OutputType.GetSystemEnvironment:
                case OutputType.GetSimpleSystemEnvironment:
                case OutputType.GetProcessInformation:
                case OutputType.GetCleanerScanData:
                case OutputType.GetHardwareInfo:
                    {
                        return JsonConvert.DeserializeObject<OutputItem>(str);
                    }
                case OutputType.GetVersion:
                    {
                        return JsonConvert.DeserializeObject<TargetFileEx>(str);
                    }
                case OutputType.CopyFile:
                case OutputType.CopyFolder:
                    {
                        return JsonConvert.DeserializeObject<CopyLogEx>(str);
                    }


                default:
                    return null;


            }
        }

        internal void SaveOutputConfig(OutputConfig config)
        {
            JsonHelper.Serialize(outputSavePath, config);
        }


        internal void LoadCommonConfig()
        {
            CommonConfig = JsonHelper.Deserialize<CommonConfig>(commonSavePath);
            if (CommonConfig == null)
            {
                CommonConfig = new CommonConfig();
            }

        }
        internal void SaveCommonConfig(CommonConfig config)
        {
            JsonHelper.Serialize(commonSavePath, config);
        }

        #endregion Load
        #region Action

        /// <summary>
        /// Runs synchronously on the calling thread and sleeps 100 ms per item. It records inputs,
        /// names the run folder, executes each output action, writes Readme.txt, then either
        /// compresses or keeps the folder, saves the output config and opens Explorer.
        /// </summary>
        internal void Output()
        {


            if (IsBusy)
            {
                return;
            }

            StringBuilder stringBuilder = new StringBuilder();

            // Worked example: 2 inputs and 4 outputs give a total of 6. Each message shows the
            // count before it is incremented, so the first message reads "0/6".
            TotalProcess = OutputConfig.Outputs.Count + InputConfig.Inputs.Count;
            CurrentProcess = 0;
            IsBusy = true;


            foreach (var item in InputConfig.Inputs)
            {
                Thread.Sleep(100);
                Message = $"{CurrentProcess}/{TotalProcess} Collecting {item.Name}...";
                string value = item.Value;
                // An input value equal to either literal starts another instance of the entry
                // executable with the argument "d" and queues an application shutdown on the UI
                // thread. It then leaves the input loop without counting that item, and the rest
                // of Output still runs.
                if (value == "log666" || value == "l6")
                {
                    Process.Start(Assembly.GetEntryAssembly().Location, "d");
                    DispatcherHelper.CheckBeginInvokeOnUI(Application.Current.Shutdown);
                    break;
                }
                CurrentProcess++;
                // Each Readme entry is "Name:Value" followed by a line break and a blank line.
                stringBuilder.AppendFormat("{0}:{1}", item.Name, item.Value);
                stringBuilder.AppendLine();
                stringBuilder.AppendLine();
            }

            // The folder name is fixed here, before the outputs run. Output items named in
            // CompressFileNames therefore contribute the Result they held before this pass, not
            // the one it is about to compute.
            currentDirName = GetOutputName();

            foreach (var item in OutputConfig.Outputs.Select(v => (OutputItem)v))
            {

                try
                {
                    Thread.Sleep(100);
                    Message = $"{CurrentProcess}/{TotalProcess} Collecting {item.Name}...";
                    CurrentProcess++;

                    string type = item.Type.ToString();
                    // The export is looked up by the enum text as the MEF contract name. If no
                    // export, or more than one, matches, GetExportedValue throws. The catch below
                    // logs that and writes it into the Readme instead of stopping the run.
                    var action = Container?.GetExportedValue<IAction>(type);
                    // Passes UpdateMessage so the action can report its own sub-status into
                    // SubMessage while it executes.
                    action?.UpdateMessage(UpdateMessage);
                    var result = action?.Execute(item);
                    // The result is kept on the item. The config save at the end of Output writes
                    // it to disk, and later GetOutputName calls can put it in file names.
                    item.Result = result;
                    stringBuilder.AppendFormat("{0}:{1}", item.Name, result);
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine();
                }
                catch (Exception ex)
                {
                    string str = string.Format("{0},{1}, Execute ex: {2}", item.Name, item.Type, ex);
                    LogHelper.WriteLog(str);
                    stringBuilder.AppendLine(str);
                }
            }

            // A null here means CommonConfig.SavePath holds a registry placeholder that could not
            // be read. Output then writes no Readme, no zip and no config, and only clears IsBusy.
            var savePath = GetCurrentSavePath();
            if (savePath == null)
            {
                IsBusy = false;
                return;
            }
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }

            var readmeFilePath = Path.Combine(savePath, "Readme.txt");
            LogHelper.WriteLog("readmeFilePath: " + readmeFilePath);
            using (StreamWriter writer = new StreamWriter(readmeFilePath))
            {
                writer.Write(stringBuilder.ToString());
            }

            // Without compression the run folder itself is handed to Explorer, so Explorer selects
            // that folder instead of a zip.
            string outputZipFile = null;
            if (CommonConfig.IsCompress)
            {
                Message = "Compressing...";
                outputZipFile = Compress();
            }
            else
            {
                outputZipFile = GetCurrentSavePath();
            }
            // Saves the output config, including each item's new Result, so the next load sees
            // this run's results.
            JsonHelper.Serialize(outputSavePath, _OutputConfig);

            IsBusy = false;
            if (outputZipFile != null)
            {
                Process.Start("explorer.exe", $"/select,{outputZipFile}");
            }
        }

        private void UpdateMessage(string msg)
        {
            SubMessage = msg;
        }

        /// <summary>
        /// Zips the whole run folder into the base save directory, so the zip sits beside the
        /// folder, and then deletes the folder. GetOutputName runs again here with a new timestamp,
        /// so the zip name can differ from the folder name by the seconds that passed.
        /// </summary>
        private string Compress()
        {
            var savePath = MainViewModel.ShareInstance?.GetCurrentSavePath();
            if (savePath == null)
            {
                Message = "Save path is null";
                return null;
            }

            // Checked separately, because SavePath can expand to null if its registry value
            // disappears between calls.
            var zipPath = ExpandEnvironmentVariables(CommonConfig.SavePath);

            if (zipPath == null)
            {
                return null;
            }

            string outputName = GetOutputName();

            var zipOutputFileName = Path.Combine(zipPath, outputName + ".zip");

            

            using (ZipFile zip = new ZipFile())
            {
                zip.AddProgress += Zip_AddProgress;
                zip.SaveProgress += Zip_SaveProgress;
                // An empty or null ZipPassword leaves the archive without a password.
                if (!string.IsNullOrEmpty(CommonConfig.ZipPassword))
                {
                    zip.Password = CommonConfig.ZipPassword;
                }
                zip.AddDirectory(savePath);
                zip.Save(zipOutputFileName);

                zip.AddProgress -= Zip_AddProgress;
                zip.SaveProgress -= Zip_SaveProgress;
            }
            try
            {
                // A failed delete is only logged. The zip path is still returned, so Output still
                // opens Explorer on the zip.
                Directory.Delete(savePath, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Delete dir ex: {ex}");
            }
            return zipOutputFileName;
        }

        private void Zip_AddProgress(object sender, AddProgressEventArgs e)
        {
        }

        /// <summary>
        /// After each entry is written, SubMessage shows entries saved over total, for example
        /// "3/10".
        /// </summary>
        private void Zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                SubMessage = $"{e.EntriesSaved}/{e.EntriesTotal}";
            }
        }

        /// <summary>
        /// Builds the run name as prefix, selected values and timestamp, joined by underscores.
        /// Worked example: PrefixName "Logs", CompressFileNames "A,B", input A with value "x" and
        /// output B with Result "y" give "Logs_x_y_" followed by the current time as
        /// yyyy_MM_dd_HH_mm_ss. FilterPath then replaces path-illegal characters with spaces.
        /// </summary>
        public string GetOutputName()
        {
            string attachName = null;

            string compressNames = CommonConfig.CompressFileNames;
            if (compressNames != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Names are matched exactly and case-sensitively, and the split does not trim
                // spaces. With "A, B", the second name is " B" and does not match an item named
                // "B".
                string[] strNames = compressNames.Split(',');
                if (strNames != null && strNames.Length > 0)
                {
                    // Matching inputs come first in list order, then matching outputs, whatever
                    // order the names have in CompressFileNames.
                    foreach (var item in InputConfig.Inputs.Select(v => (InputItem)v))
                    {
                        if (strNames.Contains(item.Name))
                        {
                            stringBuilder.AppendFormat("{0}_", item.Value);
                        }
                    }

                    foreach (var item in OutputConfig.Outputs.Select(v => (OutputItem)v))
                    {
                        if (strNames.Contains(item.Name))
                        {
                            stringBuilder.AppendFormat("{0}_", item.Result);
                        }
                    }
                    attachName = stringBuilder.ToString();
                    // Removes the one trailing separator, so the step below adds exactly one
                    // underscore before the timestamp.
                    if (attachName.EndsWith("_"))
                    {
                        attachName = attachName.Remove(attachName.Length - 1, 1);
                    }
                }
            }


            var prefixName = CommonConfig.PrefixName;
            if (!string.IsNullOrEmpty(prefixName))
            {
                prefixName += "_";
            }
            if (!string.IsNullOrEmpty(attachName))
            {
                attachName += "_";
            }
            var saveFolderName = $"{prefixName}{attachName}{DateTime.Now:yyyy_MM_dd_HH_mm_ss}";
            saveFolderName = FilterPath(saveFolderName);
            return saveFolderName;
        }


        /// <summary>
        /// Returns the base save directory plus this run's folder name. It is only meaningful after
        /// Output has set currentDirName.
        /// </summary>
        internal string GetCurrentSavePath()
        {
            var savePath = ExpandEnvironmentVariables(CommonConfig.SavePath);

            if (savePath == null)
            {
                return null;
            }
            return Path.Combine(savePath, currentDirName);
        }

        /// <summary>
        /// Replaces each backslash, slash, colon, semicolon, asterisk, question mark, double quote,
        /// angle bracket and pipe with a space, so "a:b" becomes "a b". Null becomes an empty
        /// string.
        /// </summary>
        public static string FilterPath(string path)
        {

            if (path == null)
            {
                return string.Empty;
            }
            string pattern = @"[\\/:;*?""<>|]";
            string replacement = " ";

            Regex regex = new Regex(pattern);

            return regex.Replace(path, replacement);
        }

        /// <summary>
        /// Opens the base save directory, not a particular run's folder. An unreadable registry
        /// placeholder makes this do nothing.
        /// </summary>
        internal void OpenSaveDir()
        {
            var savePath = ExpandEnvironmentVariables(CommonConfig.SavePath);

            if (savePath != null)
            {
                Process.Start("explorer.exe", savePath);
            }
        }
        #region DeleteLogCommand
        private RelayCommand _DeleteLogCommand;

        /// <summary>
        /// Gets the DeleteLogCommand.
        /// </summary>
        public RelayCommand DeleteLogCommand
        {
            get
            {
                return _DeleteLogCommand
                    ?? (_DeleteLogCommand = new RelayCommand(
                    () =>
                    {
                        var result = MessageBox.Show("This will clear the current logs and generate new logs. Are you sure you want to proceed? \r\n Tip: You can also click on Send Logs to collect and send the current logs to the Ixtelin Cortex team before cleaning.", "Confirm", MessageBoxButton.OKCancel);
                        if (result != MessageBoxResult.OK)
                        {
                            return;
                        }
                        // After confirmation, DeleteLog runs on the thread pool. IsBusy becomes
                        // true only once that task starts, not at the moment of the click.
                        Task.Run(DeleteLog);

                    },
                    () =>
                    {
                        // The command is disabled while a collection or deletion run has IsBusy
                        // set.
                        return !IsBusy;
                    }));
            }
        }



        /// <summary>
        /// Stops every listed process, then every listed service, then deletes the target of each
        /// CopyFile or CopyFolder item whose CanDelete is true. A report line is written for each
        /// step, success lines included. Whenever any line exists, the report is saved to err.txt
        /// in the current directory and opened.
        /// </summary>
        private void DeleteLog()
        {

            IsBusy = true;

            // The query is deferred. Count() enumerates it once, and the loop below enumerates it
            // again over the same collection.
            var deleteOutputItem = OutputConfig.Outputs.Select(m => (OutputItem)m).Where(m => m.Type == OutputType.CopyFile || m.Type == OutputType.CopyFolder);
            TotalProcess = deleteOutputItem.Count();
            CurrentProcess = 0;
            var deleteLog = new StringBuilder();

            var stopProcessName = CommonConfig.StopProcessNames;
            if (!string.IsNullOrEmpty(stopProcessName))
            {
                var names = stopProcessName.Split(',');
                if (names != null && names.Length > 0)
                {
                    foreach (var item in names)
                    {

                        var result = StopProcess(item);
                        // StopProcess returns null on success, giving "stop process X success". On
                        // failure the line holds the full exception text instead.
                        deleteLog.AppendFormat("stop process {0}", string.IsNullOrEmpty(result) ? item + " success" : result);
                        deleteLog.AppendLine();
                    }
                }

            }

            var stopServiceName = CommonConfig.StopServiceNames;
            if (!string.IsNullOrEmpty(stopServiceName))
            {
                var names = stopServiceName.Split(',');
                if (names != null && names.Length > 0)
                {
                    foreach (var item in names)
                    {

                        var result = StopService(item);
                        deleteLog.AppendFormat("stop services {0}", string.IsNullOrEmpty(result) ? item + " success" : result);
                        deleteLog.AppendLine();
                    }
                }

            }
            CopyLogEx copyLogItem = null;
            // Only CopyLogEx items advance CurrentProcess. Any other item with these types is
            // passed over without counting.
            foreach (var item in deleteOutputItem)
            {
                Thread.Sleep(100);
                Message = $"{CurrentProcess}/{TotalProcess} deleteing log {item.Name}...";
                copyLogItem = item as CopyLogEx;
                if (copyLogItem != null)
                {
                    try
                    {
                        // The target is expanded the same way as the save path, so registry
                        // placeholders and %VARS% work. A null expansion simply fails the Exists
                        // checks, and nothing is deleted.
                        var dstParameter = ExpandEnvironmentVariables(copyLogItem.Parameter);
                        switch (item.Type)
                        {
                            case OutputType.CopyFile:
                                // Deletion needs both an existing target and CanDelete set on the
                                // item. A missing file or folder is skipped silently, with no
                                // report line.
                                if (File.Exists(dstParameter) && copyLogItem.CanDelete)
                                {
                                    File.Delete(dstParameter);
                                    deleteLog.AppendFormat("Delete file {0} success", copyLogItem.Parameter);
                                    deleteLog.AppendLine();
                                }
                                break;
                            case OutputType.CopyFolder:
                                if (Directory.Exists(dstParameter) && copyLogItem.CanDelete)
                                {
                                    Directory.Delete(dstParameter, true);
                                    deleteLog.AppendFormat("Delete folder {0} success", copyLogItem.Parameter);
                                    deleteLog.AppendLine();
                                }
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        deleteLog.AppendFormat("Delete Failed {0}", copyLogItem == null ? "null" : copyLogItem.Parameter);
                        deleteLog.AppendLine();
                        deleteLog.AppendLine(ex.Message);
                        deleteLog.AppendLine();
                    }
                    CurrentProcess++;
                }
            }

            if (deleteLog.Length > 0)
            {
                using (StreamWriter writer = new StreamWriter("err.txt"))
                {

                    writer.Write(deleteLog.ToString());
                    writer.Flush();
                }

                Process.Start("explorer.exe", "err.txt");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Asks the service to stop only if it is running, and does not wait for it to reach the
        /// stopped state. Any exception, such as an unknown service name, comes back as its text,
        /// and null means success.
        /// </summary>
        private string StopService(string serviceName)
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                    }
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return null;
        }

        /// <summary>
        /// Every occurrence of ".exe" is removed, because GetProcessesByName takes the name without
        /// its extension. Each matching process is killed, and the method waits without a time
        /// limit for it to exit. An exception stops handling of the remaining processes of that
        /// name.
        /// </summary>
        private string StopProcess(string processName)
        {
            try
            {
                processName = processName.Replace(".exe", "");
                var ps = System.Diagnostics.Process.GetProcessesByName(processName);
                if (ps != null && ps.Length > 0)
                {
                    foreach (var item in ps)
                    {
                        item.Kill();
                        item.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }
        #endregion

        #endregion

        /// <summary>
        /// Resolves an angle-bracketed registry reference first, then removes "(x86)" on a 32-bit
        /// OS, then expands %VARS%. Worked example:
        /// "&lt;HKEY_LOCAL_MACHINE:SOFTWARE\X&lt;Dir&gt;&gt;\logs" has the outer brackets matched
        /// greedily. ReadRegedit receives "HKEY_LOCAL_MACHINE:SOFTWARE\X&lt;Dir&gt;", and if it
        /// returns "C:\App", the result is "C:\App\logs".
        /// </summary>
        internal static string ExpandEnvironmentVariables(string parameter)
        {
            string pattern = "<(.*)>";

            var m = Regex.Match(parameter, pattern);
            if (m.Groups.Count > 1)
            {
                string checkStr = ReadRegedit(m.Groups[1].Value);
                // An unreadable registry value makes the whole path null, and every caller treats
                // that as having no usable path.
                if (checkStr == null)
                {
                    return null;
                }
                parameter = Regex.Replace(parameter, pattern, checkStr);
            }

            if (!Environment.Is64BitOperatingSystem && parameter.Contains("(x86)"))
            {
                parameter = parameter.Replace("(x86)", "");
            }
            return Environment.ExpandEnvironmentVariables(parameter);

        }


        /// <summary>
        /// Expects the form "HIVE:subkey&lt;valueName&gt;". The greedy groups split at the last
        /// colon and the last "&lt;", and the hive must be spelled exactly as one of the five full
        /// names. An unknown hive, a missing key, a missing value or any exception gives null.
        /// </summary>
        private static string ReadRegedit(string path)
        {
            try
            {
                string pattern = "(.*):(.*)<(.*)>";
                var match = Regex.Match(path, pattern);
                if (match.Groups.Count < 4)
                {
                    return null;
                }
                string hive = match.Groups[1].Value;
                path = match.Groups[2].Value;
                string valueName = match.Groups[3].Value;

                string ret = null;
                Microsoft.Win32.RegistryKey key = null;
                switch (hive)
                {
                    case "HKEY_CLASSES_ROOT":
                        key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(path);
                        break;
                    case "HKEY_CURRENT_USER":
                        key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path);
                        break;
                    case "HKEY_LOCAL_MACHINE":
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                        break;
                    case "HKEY_USERS":
                        key = Microsoft.Win32.Registry.Users.OpenSubKey(path);
                        break;
                    case "HKEY_CURRENT_CONFIG":
                        key = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(path);
                        break;

                }
                // Using a null key here is allowed, and the null-conditional calls then make the
                // result null.
                using (key)
                {
                    ret = key?.GetValue(valueName)?.ToString();
                }
                return ret;
            }
            catch (Exception)
            {
                //ignore
            }
            return null;
        }
    }
}
