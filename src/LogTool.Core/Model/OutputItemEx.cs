namespace LogTool.Model.OutputItemEx
{
    /// <summary>
    /// LogName is the event log to read, for example "Application".
    /// </summary>
    public class SystemLogEx : OutputItem
    {
        public string LogName { get; set; }
    }

    /// <summary>
    /// FilePath is the file whose version is read; it may hold %VAR% and registry references.
    /// </summary>
    public class TargetFileEx : OutputItem
    {
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Parameter is the file or folder to copy; CanDelete lets Delete Logs remove it.
    /// </summary>
    public class CopyLogEx : OutputItem
    {
        public string Parameter { get; set; }
        public bool CanDelete { get; set; }
    }
}
