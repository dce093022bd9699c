using System.Threading.Tasks;
using System.Windows;

namespace LogTool
{
    /// <summary>
    /// Shown without arguments: the inputs, Send Logs, Delete Logs and the progress.
    /// </summary>
    public partial class SimpleWindow : Window
    {
        public SimpleWindow()
        {
            InitializeComponent();
            DataContext = MainViewModel.ShareInstance;
        }

        /// <summary>
        /// Output blocks until the run ends and marshals to the UI itself, so it runs on a worker.
        /// </summary>
        private void SendLogs_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() => MainViewModel.ShareInstance.Output());
        }
    }
}
