using LogTool.Model;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace LogTool
{
    /// <summary>
    /// Shown with any argument: the simple window's part, Open save folder and the three configs.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel viewModel = MainViewModel.ShareInstance;
        private readonly ItemsConfigViewModel<InputType> inputs;
        private readonly ItemsConfigViewModel<OutputType> outputs;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
            inputs = new ItemsConfigViewModel<InputType>(viewModel.InputConfig.Inputs, typeof(InputType));
            outputs = new ItemsConfigViewModel<OutputType>(viewModel.OutputConfig.Outputs, typeof(OutputType));
            inputsEditor.Content = inputs;
            outputsEditor.Content = outputs;
            commonGrid.SelectedObject = viewModel.CommonConfig;
        }

        /// <summary>
        /// Output blocks until the run ends and marshals to the UI itself, so it runs on a worker.
        /// </summary>
        private void SendLogs_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() => viewModel.Output());
        }

        private void OpenSaveDir_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenSaveDir();
        }

        /// <summary>
        /// Saves the edited entries, then loads them again, so each comes back as its type's class.
        /// </summary>
        private void SaveInputs_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SaveInputConfig(new InputConfig { Inputs = new ObservableCollection<dynamic>(inputs.Models) });
            viewModel.LoadInputConfig();
        }

        private void SaveOutputs_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SaveOutputConfig(new OutputConfig { Outputs = new ObservableCollection<dynamic>(outputs.Models) });
            viewModel.LoadOutputConfig();
        }

        private void SaveCommon_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SaveCommonConfig(viewModel.CommonConfig);
        }
    }
}
