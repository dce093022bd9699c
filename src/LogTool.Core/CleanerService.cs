/*
 * Wraps the native cleaner in async methods that run each import on the thread pool and gather
 * callback data in static lists. InitlizeAsync registers the callback delegates once, and static
 * fields hold them so their function pointers stay valid. GetTrashAsync, GetCategoryAsync and
 * TestScan each clear a list, make the native call, then return whatever the matching callback
 * appended in the meantime. GetScannedFiles fills lastHuntedFileInfo, GetSubCategory fills
 * lastCategoryInfo, and progress callbacks feed lastTestScan and the ProgressChanged event. Delete
 * progress and completion only update static fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace LogTool
{
    public static class CleanerService
    {
        /// <summary>
        /// Each list is filled by a native callback and handed back as-is by its query method, so
        /// the same instance is cleared at the start of the next query. lastLanguageInfo is only
        /// ever appended to here.
        /// </summary>
        private static List<CleanerSDKWrapper.HuntedFileInfo> lastHuntedFileInfo = new List<CleanerSDKWrapper.HuntedFileInfo>();
        private static List<CleanerSDKWrapper.CategoryInfo> lastCategoryInfo = new List<CleanerSDKWrapper.CategoryInfo>();
        private static List<CleanerSDKWrapper.LanguageData> lastLanguageInfo = new List<CleanerSDKWrapper.LanguageData>();
        private static List<string> lastTestScan = new List<string>();

        /// <summary>
        /// Static fields keep each delegate reachable for the class's lifetime. The native module
        /// holds only the function pointer made from it, which stays valid only while the delegate
        /// is not collected.
        /// </summary>
        private static CleanerSDKWrapper.PFNSubCategoryDatasCallback _scanCategoryCallBack = new CleanerSDKWrapper.PFNSubCategoryDatasCallback(SubCategoryDatasCallback);

        private static CleanerSDKWrapper.PFNProgressChangeedCallback _progressChangedCallBack = new CleanerSDKWrapper.PFNProgressChangeedCallback(ProgressChangeed);
        private static CleanerSDKWrapper.PFNItemScanFinishedCallback _itemScanFinishedCallBack = new CleanerSDKWrapper.PFNItemScanFinishedCallback(_ItemScanFinished);
        private static CleanerSDKWrapper.PFNItemDeleteProcessCallback _itemDeleteProcessCallBack = new CleanerSDKWrapper.PFNItemDeleteProcessCallback(ItemDeleteProcess);
        private static CleanerSDKWrapper.PFNDeleteItemFinishedCallback _itemDeleteFinishedCallBack = new CleanerSDKWrapper.PFNDeleteItemFinishedCallback(ItemDeleteFinished);

        private static CleanerSDKWrapper.PFNHuntedFilesDatasCallback _huntedFilesDatasCallback = new CleanerSDKWrapper.PFNHuntedFilesDatasCallback(HuntedFilesDatasCallback);
        private static CleanerSDKWrapper.PFNNativeDllLogCallback _nativeDllLogCallBack = new CleanerSDKWrapper.PFNNativeDllLogCallback(NativeDllLog);
        private static CleanerSDKWrapper.PFNFileDeleteFailedCallback _deleteFailedCallBack = new CleanerSDKWrapper.PFNFileDeleteFailedCallback(DeleteFailedCallBack);

        private static CleanerSDKWrapper.PFNDatasCallback _callBack = new CleanerSDKWrapper.PFNDatasCallback(NativeCallBack);

        /// <summary>
        /// The flag is set only after RegisterCallBack returns. If InitModule throws, for example
        /// because the DLL cannot be loaded, the next InitlizeAsync tries again.
        /// </summary>
        private static bool _isInitlized = false;
        /// <summary>
        /// These hold the last values reported by the delete callbacks; each report overwrites the
        /// previous one.
        /// </summary>
        private static int _percent = 0;
        private static int _scanedCount = 0;
        private static int _deletedCount = 0;
        private static string _fileName;
        /// <summary>
        /// Raised from ProgressChangeed with a null sender and the percent. It runs on the thread
        /// that invoked the native callback and is not marshalled to the UI dispatcher.
        /// </summary>
        public static event EventHandler<int> ProgressChanged;
        private static string _lastCategoryId = null;
        private static Int64 _lastCategoryIdTotalBytes = 0;
        #region Sdk Method
        public static Task InitlizeAsync()
        {
            return Task.Run(() =>
                {
                    if (!_isInitlized)
                    {
                        RegisterCallBack();
                        _isInitlized = true;
                    }
                });
        }

        public static void RegisterCallBack()
        {
            // The database path is fixed, under the machine-wide application-data folder, for
            // example beneath C:\ProgramData on a default install.
            string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Ixtelin\IxtelinCortex\CortexCleanDB.db");
            
            CleanerSDKWrapper.InitModule(true, dbPath, _progressChangedCallBack, _itemScanFinishedCallBack, _itemDeleteProcessCallBack, _itemDeleteFinishedCallBack, _nativeDllLogCallBack, _scanCategoryCallBack, _huntedFilesDatasCallback, _callBack, _deleteFailedCallBack);

        }

        /// <summary>
        /// The returned list is the shared lastHuntedFileInfo, holding whatever
        /// HuntedFilesDatasCallback added before GetScannedFiles returned. Copy it before calling
        /// again, because the next call clears it.
        /// </summary>
        public static async Task<List<CleanerSDKWrapper.HuntedFileInfo>> GetTrashAsync(string id, int startIndex, int count)
        {
            lastHuntedFileInfo.Clear();
            await Task.Run(() => { CleanerSDKWrapper.GetScannedFiles(id, startIndex, count); });
            return lastHuntedFileInfo;
        }

        /// <summary>
        /// IDs are joined with semicolons and no trailing one, so ["a","b","c"] gives "a;b;c". A
        /// null list still starts a scan, with an empty string. CleanSearchResult is always issued
        /// before StartScan, in the same worker task.
        /// </summary>
        public static async Task StartScanAsync(List<string> ids)
        {
            await Task.Run(() =>
                {
                    StringBuilder builder = new StringBuilder();
                    if (ids != null)
                        for (int i = 0; i < ids.Count; i++)
                        {
                            builder.Append(ids[i]);
                            if (i != ids.Count - 1)
                            {
                                builder.Append(";");
                            }
                        }
                    CleanerSDKWrapper.CleanSearchResult();
                    CleanerSDKWrapper.StartScan(builder.ToString());
                });
        }

        /// <summary>
        /// Returns lastTestScan, the file paths ProgressChangeed recorded while the native TestScan
        /// ran. Any other progress callback arriving in that time also adds its path.
        /// </summary>
        public static async Task<List<string>> TestScan(string path, string filter, string deletemethod)
        {
            lastTestScan.Clear();
            await Task.Run(() => CleanerSDKWrapper.TestScan(path, filter, deletemethod));
            return lastTestScan;
        }

        public static Task<int> TestDelete()
        {
            return Task.Run(() => CleanerSDKWrapper.TestDelete());
        }

        /// <summary>
        /// result is written inside the lambda and read after the await. If StopScan throws, the
        /// exception surfaces from the await instead.
        /// </summary>
        public static async Task<int> StopScanAsync()
        {
            int result = -1;
            await Task.Run(() => result = CleanerSDKWrapper.StopScan());
            return result;
        }

        /// <summary>
        /// Unlike StartScanAsync, a null or empty list returns without any native call, and there
        /// is no CleanSearchResult step. Otherwise the join is the same, so ["x"] gives "x".
        /// </summary>
        public static async Task StartCleanAsync(List<string> ids)
        {
            await Task.Run(() =>
                {
                    if (ids == null || ids.Count == 0)
                    {
                        return;
                    }
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < ids.Count; i++)
                    {
                        builder.Append(ids[i]);
                        if (i != ids.Count - 1)
                        {
                            builder.Append(";");
                        }
                    }
                    CleanerSDKWrapper.StartClean(builder.ToString());
                });
        }

        public static async Task<int> StopCleanAsync()
        {
            int result = -1;
            await Task.Run(() => result = CleanerSDKWrapper.StopClean());
            return result;
        }

        /// <summary>
        /// Same pattern as GetTrashAsync: the shared lastCategoryInfo list is cleared and returned,
        /// so the next call resets what this one returned.
        /// </summary>
        public static async Task<List<CleanerSDKWrapper.CategoryInfo>> GetCategoryAsync(string id)
        {
            lastCategoryInfo.Clear();
            // Filled synchronously by SubCategoryDatasCallback during GetSubCategory; id must not be
            // null.
            await Task.Run(() => CleanerSDKWrapper.GetSubCategory(id.ToString()));
            return lastCategoryInfo;
        }

        /// <summary>
        /// The custom-config and cookie-filter wrappers discard the native return code; each task
        /// completes once the call returns.
        /// </summary>
        public static Task DeleteCustomConfigAsync(string configName, string key)
        {
            return Task.Run(() => { CleanerSDKWrapper.DeleteCustomConfig(configName, key); });
        }

        public static Task SetCustomConfigAsync(string configName, string key, string value)
        {
            return Task.Run(() =>
                {
                    CleanerSDKWrapper.SetCustomConfig(configName, key, value);
                });
        }

        public static Task SetCookieFiltersAsync(string cookies)
        {
            return Task.Run(() =>
                {
                    CleanerSDKWrapper.SetCookieFilters(cookies);
                });
        }
        #endregion

        #region SDK Callback

        /// <summary>
        /// Receives every PFNDatasCallback. Empty arrays are ignored, only the language type is
        /// decoded, and any other type is dropped.
        /// </summary>
        private static void NativeCallBack(Int32 size,
            IntPtr ptr,
            Int32 type)
        {
            if (size == 0)
            {
                return;
            }
            if (type == CleanerSDKWrapper.FILECLEANER_DATATYPE_LANGUAGE)
            {
                HandleLanguage(size, ptr);
            }
        }

        private static void HandleLanguage(Int32 size, IntPtr ptr)
        {
            try
            {
                // Array stride is the marshalled struct size.
                int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CleanerSDKWrapper.LanguageData));
                // On 64-bit the stride is 16 bytes, so element 2 is read at ptr + 32. offset * i
                // widens to long because i is uint, so the address arithmetic does not overflow
                // int.
                for (uint i = 0; i < size; i++)
                {
                    CleanerSDKWrapper.LanguageData info =
                        (CleanerSDKWrapper.LanguageData)System.Runtime.InteropServices.Marshal.PtrToStructure(
                            new IntPtr(ptr.ToInt64() + offset * i), typeof(CleanerSDKWrapper.LanguageData));
                    lastLanguageInfo.Add(info);
                }


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Copies each HuntedFileInfo, 24 bytes apart on 64-bit, into lastHuntedFileInfo. An
        /// exception stops the loop and is swallowed, so it does not propagate into the native
        /// caller, and the elements already copied stay in the list.
        /// </summary>
        private static void HuntedFilesDatasCallback(Int32 size, IntPtr ptr)
        {
            if (size == 0)
            {
                return;
            }
            try
            {
                int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CleanerSDKWrapper.HuntedFileInfo));
                for (uint i = 0; i < size; i++)
                {
                    CleanerSDKWrapper.HuntedFileInfo fileInfo =
                        (CleanerSDKWrapper.HuntedFileInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(
                            new IntPtr(ptr.ToInt64() + offset * i), typeof(CleanerSDKWrapper.HuntedFileInfo));
                    lastHuntedFileInfo.Add(fileInfo);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same copy loop for CategoryInfo with a 96-byte stride on 64-bit, filling
        /// lastCategoryInfo for GetCategoryAsync.
        /// </summary>
        private static void SubCategoryDatasCallback(Int32 size, IntPtr ptr)
        {
            if (size == 0)
            {
                return;
            }
            try
            {
                int offset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CleanerSDKWrapper.CategoryInfo));
                for (uint i = 0; i < size; i++)
                {
                    CleanerSDKWrapper.CategoryInfo categoryInfo =
                        (CleanerSDKWrapper.CategoryInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(
                            new IntPtr(ptr.ToInt64() + offset * i), typeof(CleanerSDKWrapper.CategoryInfo));
                    lastCategoryInfo.Add(categoryInfo);
                }
            }
            catch (Exception)
            {

            }
        }

        private static void NativeDllLog(string log)
        {
        }

        /// <summary>
        /// Stores the latest progress in static fields, overwriting the previous report. totalBytes
        /// is not kept here; ItemDeleteFinished records the byte total.
        /// </summary>
        private static void ItemDeleteProcess(int percent, Int64 totalBytes, string categoryId, string fileName, int scanedCount, int deletedCount)
        {
            _percent = percent;
            _lastCategoryId = categoryId;
            _fileName = fileName;
            _scanedCount = scanedCount;
            _deletedCount = deletedCount;
        }
        private static void DeleteFailedCallBack(string id, string path, int type, Int64 size, Int32 pid)
        {
        }

        /// <summary>
        /// Overwrites the last category ID, byte total and percent; fileCount is not stored.
        /// </summary>
        private static void ItemDeleteFinished(string categoryId, Int64 totalBytes, int fileCount, int percent)
        {
            _lastCategoryId = categoryId;
            _lastCategoryIdTotalBytes = totalBytes;
            _percent = percent;
        }

        private static void _ItemScanFinished(string categoryId, Int64 totalBytes, int fileCount, int percent, int type)
        {
        }

        /// <summary>
        /// Every progress report appends its path to lastTestScan, even when filePath is null. It
        /// then notifies ProgressChanged subscribers synchronously on the callback thread.
        /// </summary>
        private static void ProgressChangeed(int percent, Int64 total, string filePath, int param5, String param6)
        {
            lastTestScan.Add(filePath);
            ProgressChanged?.Invoke(null, percent);
        }
        #endregion
    }
}
