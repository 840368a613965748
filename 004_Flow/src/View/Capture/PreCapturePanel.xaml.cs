/*
 * Lets the user work through a pre-capture checklist. If the checkbox list has no source, it binds
 * to the checklist items of the CaptureDockPanel held as DataContext, and Done hands control back
 * to that panel's CheckPreCapture.
 */
using NLog;
using Flow.Controller.Capture;
using Flow.Lib;
using Flow.Lib.Preferences;
using Flow.Schema;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using System.Runtime.Remoting.Lifetime;

namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for PreCapturePanel.xaml
    /// </summary>
    public partial class PreCapturePanel : UserControl
    {
        public PreCapturePanel()
        {
            InitializeComponent();
        }

        private void lstCheckBoxes_Loaded(object sender, RoutedEventArgs e)
        {
            // Bind to precapturechecklist by default
            if (lstCheckBoxes.ItemsSource == null)
            {
                // DataContext must be a CaptureDockPanel at load time; any other type makes the
                // as-cast null and this line throws.
                lstCheckBoxes.ItemsSource = (this.DataContext as CaptureDockPanel).ProjectController.PreCaptureCheckList.CheckListItems;
            }
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CaptureDockPanel).CheckPreCapture();
        }
    }
}
