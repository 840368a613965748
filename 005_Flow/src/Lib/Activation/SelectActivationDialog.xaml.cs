using System.Collections.Generic;
using System.Windows;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// Picks one of several activation files (Activation*.dat) at start-up, with the start-up
    /// flags to force. The first file is chosen unless the user picks another.
    /// </summary>
    public partial class SelectActivationDialog : Window
    {
        public string selectedFileName;

        public SelectActivationDialog(List<string> activationFileNames)
        {
            InitializeComponent();
            lstActivationFiles.ItemsSource = activationFileNames;
            lstActivationFiles.SelectedIndex = 0;
            selectedFileName = activationFileNames.Count > 0 ? activationFileNames[0] : null;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (lstActivationFiles.SelectedItem != null)
                selectedFileName = (string)lstActivationFiles.SelectedItem;
            DialogResult = true;
        }
    }
}
