/*
 * Starts the WPF application: it routes unhandled exceptions to the crash log, Notepad and a
 * message box, and chooses the window from the command line.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.IO.IsolatedStorage;

using GalaSoft.MvvmLight.Threading;

namespace LogTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        public App()
        {
            // Application.Current is already this instance here, set by the base constructor, so
            // both handlers are attached before any window opens.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherHelper.Initialize();
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Both the message and the stack trace are logged, then Notepad opens the log before
            // the message box blocks.
            Exception ex = (Exception)e.ExceptionObject;
            string message = string.Format("{0}\r\n{1}", ex.Message, ex.StackTrace);
            LogHelper.WriteLog(message);
            Process.Start("notepad.exe", LogHelper.LogPath);
            MessageBox.Show(message);
        }

        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only the message is logged here, without the stack trace, and e.Handled stays false.
            var message = e.Exception.Message;
            LogHelper.WriteLog(message);
            Process.Start("notepad.exe", LogHelper.LogPath);
            MessageBox.Show(message);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // No arguments show SimpleWindow and any argument shows MainWindow. ShowDialog blocks
            // Startup until the window closes.
            if (e.Args == null || e.Args.Length == 0)
            {
                SimpleWindow window = new SimpleWindow();
                window.ShowDialog();
            }
            else
            {
                MainWindow window = new MainWindow();
                window.ShowDialog();
            }


        }
    }
}
