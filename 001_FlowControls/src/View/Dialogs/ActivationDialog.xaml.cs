using System.Windows;
using System.Windows.Controls;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.Dialogs
{
    public partial class ActivationDialog : UserControl
    {
        public FlowMasterDataContext FlowMasterDataContext { get; set; }
        
        public ActivationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On OK button click handler closes the hosting window with a positive dialog result.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uxOk_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

	        // When the control is not hosted in a window, the click does nothing.
	        if (window == null)
	        {
		        return;
	        }

            // Setting DialogResult closes the window only if it was opened with ShowDialog. On a
            // window shown any other way, WPF throws InvalidOperationException.
            window.DialogResult = true;
        }
    }
}
