namespace LogTool.Model
{
    /// <summary>
    /// Settings shared by every run. The name lists are comma separated.
    /// </summary>
    public class CommonConfig
    {
        public string SavePath { get; set; }
        public string PrefixName { get; set; }
        public string CompressFileNames { get; set; }
        public bool IsCompress { get; set; }
        public string ZipPassword { get; set; }
        public string StopProcessNames { get; set; }
        public string StopServiceNames { get; set; }
    }
}
