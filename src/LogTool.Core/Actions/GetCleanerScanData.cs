using LogTool.Model;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

namespace LogTool.Actions
{
    /// <summary>
    /// Scans the cleaner's top-level categories and writes each category with the files it found.
    /// </summary>
    [Export("GetCleanerScanData", typeof(IAction))]
    public class GetCleanerScanData : ActionBase
    {
        public override string Execute(OutputItem item)
        {
            CleanerService.InitlizeAsync().Wait();
            var ids = CleanerService.GetCategoryAsync("0").Result.Select(c => c.ID).ToList();
            EventHandler<int> progressChanged = (sender, percent) => Report($"Scanning {percent}%");
            CleanerService.ProgressChanged += progressChanged;
            try
            {
                CleanerService.StartScanAsync(ids).Wait();
            }
            finally
            {
                CleanerService.ProgressChanged -= progressChanged;
            }
            // Read again for the SIZE and COUNT of the scan; copied because the next call clears the list.
            var categories = CleanerService.GetCategoryAsync("0").Result.ToList();
            var builder = new StringBuilder();
            foreach (var category in categories)
            {
                builder.AppendLine($"{category.NAMEKEY} ({category.ID}): {category.COUNT} files, {category.SIZE} bytes");
                foreach (var file in CleanerService.GetTrashAsync(category.ID, 0, category.COUNT).Result)
                {
                    builder.AppendLine($"\t{file.Path}\t{file.SIZE}");
                }
            }
            WriteFile(item, builder.ToString());
            return $"{categories.Sum(c => c.COUNT)} files, {categories.Sum(c => c.SIZE)} bytes";
        }
    }
}
