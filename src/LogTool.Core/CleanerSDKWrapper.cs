/*
 * Declares the P/Invoke surface of a native file-cleaning library: status and data-type codes,
 * StdCall entry points taking UTF-16 strings, the callback signatures the library calls back
 * through, and the structs those callbacks hand over as arrays. InitModule is the only import that
 * hands over callback pointers. CleanerService calls it first and then reads the results of the
 * other calls, such as GetScannedFiles or GetSubCategory, from those callbacks. Nothing here keeps
 * delegates alive or copies the arrays; CleanerService does both.
 */
using System;
using System.Runtime.InteropServices;

namespace LogTool
{
    public class CleanerSDKWrapper
    {
        /// <summary>
        /// Return codes of the native calls: FILECLEANER_OK is zero and the other status values are
        /// distinct and nonzero.
        /// </summary>
        public const int FILECLEANER_NOMOREINFO = 40;
        public const int FILECLEANER_BUSY = 30;
        public const int FILECLEANER_SIZELIMIT = 20;
        public const int FILECLEANER_OK = 0;
        /// <summary>
        /// This is not a status. CleanerService compares it with the type argument of
        /// PFNDatasCallback to recognise a LanguageData array.
        /// </summary>
        public const int FILECLEANER_DATATYPE_LANGUAGE = 50;
        /// <summary>
        /// The library is loaded at the first call to any import below, so a missing file shows up
        /// only then, as DllNotFoundException.
        /// </summary>
        private const string dllPath = @"SDK\SystemCleanner\FileCleaner.dll";

        /// <summary>
        /// The bool is marshalled as one byte. The nine delegates are positional because the native
        /// side receives only function pointers, so each must match the signature expected in its
        /// slot. The delegate objects must also stay reachable for as long as the module may call
        /// them.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "__InitModule", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int InitModule(
            [MarshalAs(UnmanagedType.I1)]bool isPrintDebugLog,
            string dbPath,
            PFNProgressChangeedCallback progressCallBack,
            PFNItemScanFinishedCallback itemScanFinishedCallback,
            PFNItemDeleteProcessCallback itemDeletedProcessCallback,
            PFNDeleteItemFinishedCallback itemDeletedFinishedCallback,
            PFNNativeDllLogCallback nativeDllLogCallBack,
            PFNSubCategoryDatasCallback datasCallback,
            PFNHuntedFilesDatasCallback huntedFilesDatasCallback,
            PFNDatasCallback callBack,
            PFNFileDeleteFailedCallback fileDeleteFailedCallback
            );

        /// <summary>
        /// bufferSize is passed by reference, so the native side can read the capacity of
        /// outStringBuffer and also write a value back. The caller supplies the buffer as a raw
        /// pointer.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "__GetCategorys", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCategorys(
            string categoryID,
            IntPtr outStringBuffer,
            ref int bufferSize
            );


        /// <summary>
        /// All category IDs go in one string; CleanerService builds it by joining the IDs with
        /// semicolons.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "__StartScan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int StartScan(string categoryIDs);

        [DllImport(dllPath, EntryPoint = "__CleanSearchResult", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CleanSearchResult();

        [DllImport(dllPath, EntryPoint = "__StartClean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int StartClean(string categoryIDs);

        /// <summary>
        /// Unlike StartClean, the IDs go in as a raw pointer, so the caller must build the UTF-16
        /// string memory and keep it valid for the duration of the call.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "__StartCleanToRecycle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int StartCleanToRecycle(IntPtr categoryIDs);

        [DllImport(dllPath, EntryPoint = "__StopScan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int StopScan();

        [DllImport(dllPath, EntryPoint = "__StopClean", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int StopClean();

        /// <summary>
        /// Returns only a code. CleanerService passes its startIndex and count straight through and
        /// collects the files from PFNHuntedFilesDatasCallback.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "__GetScannedFiles", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetScannedFiles(string categoryID, int startIndex, int size);

        [DllImport(dllPath, EntryPoint = "__GetSubCategory", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSubCategory(string categoryID);

        [DllImport(dllPath, EntryPoint = "__RegistryBackup", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegistryBackup(string categoryID);

        [DllImport(dllPath, EntryPoint = "__RegistryRestore", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegistryRestore(string categoryID);

        [DllImport(dllPath, EntryPoint = "__TestScan", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int TestScan(string path, string filterstr, string deletemethods);

        [DllImport(dllPath, EntryPoint = "__TestDelete", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int TestDelete();

        [DllImport(dllPath, EntryPoint = "__SetCookieFilters", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetCookieFilters(string filters);

        [DllImport(dllPath, EntryPoint = "__SetCustomConfig", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetCustomConfig(
            string configName,
            string key,
            string value);


        [DllImport(dllPath, EntryPoint = "__DeleteCustomConfig", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int DeleteCustomConfig(
            string configName,
            string key);


        /// <summary>
        /// Every callback signature uses StdCall and Unicode, so string arguments arrive as UTF-16
        /// and are copied into managed strings before the handler runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNProgressChangeedCallback(int percent, Int64 total, string filePath, int param5, String param6);

        /// <summary>
        /// ptr addresses size consecutive elements laid out like the CategoryInfo struct below.
        /// CleanerService copies each element out during the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNSubCategoryDatasCallback(int size, IntPtr ptr); // CategoryInfo[]

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNItemDeleteProcessCallback(int percent, Int64 bytes, string category, string fileName, int scanedCount, int deletedCount);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNDeleteItemFinishedCallback(string categoryId, Int64 totalBytes, int fileCount, int percent);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNItemScanFinishedCallback(string categoryId, Int64 size, int total, int percent, int type);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNNativeDllLogCallback(string log);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNHuntedFilesDatasCallback(int size, IntPtr ptr);     //HuntedFileInfo[]

        /// <summary>
        /// type tells which struct the array holds; CleanerService recognises only
        /// FILECLEANER_DATATYPE_LANGUAGE.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNDatasCallback(int size, IntPtr ptr, int type); // LanguageData[]

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void PFNFileDeleteFailedCallback(string id, string path, int type, Int64 size, int pid);


        /// <summary>
        /// The sequential layout must match the native struct field for field. The seven leading
        /// strings are pointers, so in a 64-bit process SIZE starts at offset 56 and COUNT at 64.
        /// ISNODE follows at 72 after four padding bytes, and Marshal.SizeOf gives 96, the stride
        /// CleanerService uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CategoryInfo
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ID;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string PID;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string INFOKEY;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string NAMEKEY;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string WARNINGKEY;

            /// <summary>
            /// ISRECOMMEND, ISNODE and SORTINDEX arrive as text, not numbers, so any flag or
            /// ordering use needs parsing first.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ISRECOMMEND;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string IConPath;

            public Int64 SIZE;
            public Int32 COUNT;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string ISNODE;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string SORTINDEX;

            public Int32 SpecialType;

        }

        /// <summary>
        /// LPTStr is UTF-16 on Windows, so these strings marshal the same way as the LPWStr fields
        /// of CategoryInfo. On 64-bit the struct is 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HuntedFileInfo
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string CID;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string Path;

            public Int64 SIZE;
        }

        /// <summary>
        /// Key/value pair delivered through PFNDatasCallback when its type is
        /// FILECLEANER_DATATYPE_LANGUAGE. It holds two string pointers, so each element is 16 bytes
        /// on 64-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LanguageData
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Key;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string Value;
        }
    }
}
