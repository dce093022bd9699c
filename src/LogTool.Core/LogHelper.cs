/*
 * Appends timestamped lines to a crash log under the user's local application-data folder,
 * creating the folder when it is missing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows;

namespace LogTool
{
    public static class LogHelper
    {
        public static string LogPath { get; private set; }
        /// <summary>
        /// The path is computed once, before the first use of LogHelper, so it stays fixed for the
        /// life of the process.
        /// </summary>
        static LogHelper()
        {
            LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LogTools", "crash.log");
        }

        /// <summary>
        /// Opens, writes and closes the file on every call. Any failure is swallowed, so logging
        /// never throws to the caller and a message that fails to write is lost.
        /// </summary>
        public static void WriteLog(string message)
        {
            try
            {
                var path = Path.GetDirectoryName(LogPath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                using (StreamWriter sw = new StreamWriter(LogPath, true))
                {
                    sw.WriteLine("[{0}] {1}", DateTime.Now, message);
                }
            }
            catch
            {

            }

        }


    }
}
