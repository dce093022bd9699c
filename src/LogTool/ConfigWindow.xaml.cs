using System.Windows;

namespace LogTool
{
    /// <summary>
    /// Edits one config entry in a property grid; OK closes it with DialogResult true.
    /// </summary>
    public partial class ConfigWindow : Window
    {
        public ConfigWindow()
        {
            InitializeComponent();
        }

        public void SetObject(object obj)
        {
            propertyGrid.SelectedObject = obj;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
