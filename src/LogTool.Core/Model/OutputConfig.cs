using System.Collections.ObjectModel;

namespace LogTool.Model
{
    /// <summary>
    /// Each name is also the MEF contract name of the IAction that collects it.
    /// </summary>
    public enum OutputType
    {
        GetSystemLog,
        GetSystemEnvironment,
        GetSimpleSystemEnvironment,
        GetProcessInformation,
        GetCleanerScanData,
        GetHardwareInfo,
        GetVersion,
        CopyFile,
        CopyFolder
    }

    /// <summary>
    /// One collection step; Result keeps what its action returned on the last run.
    /// </summary>
    public class OutputItem
    {
        public string Name { get; set; }
        public OutputType Type { get; set; }
        public string Result { get; set; }
    }

    /// <summary>
    /// Holds OutputItem or its Ex classes; the loader rebuilds each element by its Type.
    /// </summary>
    public class OutputConfig
    {
        public ObservableCollection<dynamic> Outputs { get; set; } = new ObservableCollection<dynamic>();
    }
}
