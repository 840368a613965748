/*
 * Sets where designer output goes, either an image folder or a printer, and fills the image format
 * and render quality lists in code. It binds to the FlowMasterDataContext it is given and writes
 * each choice into its PreferenceManager as soon as the user makes it. The OK handler submits
 * changes, saves preferences and then closes the hosting window with a true result.
 */
using Flow.Schema.LinqModel.DataContext;
using Flow.Controls;
using Flow.Designer.Lib;
using Flow.Designer.Model;
using Flow.Designer.Model.Settings;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;


namespace Flow.Designer.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ImagePrintSetup.xaml
    /// </summary>
    public partial class ImagePrintSetup : UserControl
    {
        public FlowMasterDataContext FlowMasterDataContext { get; set; }

        public ImagePrintSetup(FlowMasterDataContext fmdc)
        {
            // The same object is the binding source for the XAML and the store that the handlers
            // below write preferences into.
            DataContext = fmdc;
            FlowMasterDataContext = fmdc;

            InitializeComponent();

            this.uxImageFormats.Items.Clear();
            this.uxImageFormats.Items.Add("JPG");
            this.uxImageFormats.Items.Add("PNG");

            this.cmbRenderQuality.Items.Clear();
            // Render quality is offered as the integers 1 through 10.
            this.cmbRenderQuality.Items.Add(1);
            this.cmbRenderQuality.Items.Add(2);
            this.cmbRenderQuality.Items.Add(3);
            this.cmbRenderQuality.Items.Add(4);
            this.cmbRenderQuality.Items.Add(5);
            this.cmbRenderQuality.Items.Add(6);
            this.cmbRenderQuality.Items.Add(7);
            this.cmbRenderQuality.Items.Add(8);
            this.cmbRenderQuality.Items.Add(9);
            this.cmbRenderQuality.Items.Add(10);

            // PrintDestination 1 means image output and 0 means printer, matching the Checked
            // handlers below; any other value leaves both radio buttons as the XAML set them.
            var initialDestination = FlowMasterDataContext.PreferenceManager.Layout.Designer.PrintDestination;
            if(initialDestination == 1)
            {
                this.uxPrintToImage.IsChecked = true;
                this.uxPrintToPrinter.IsChecked = false;
            }
            else if(initialDestination == 0)
            {
                this.uxPrintToImage.IsChecked = false;
                this.uxPrintToPrinter.IsChecked = true;
            }
        }

        private void uxBrowsePrintDir_Click(object sender, RoutedEventArgs e)
        {
            string folder = DialogUtility.SelectFolder(FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Output Folder");
            // A cancelled or empty selection leaves every stored path unchanged.
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }



            // The chosen folder updates three places: the start folder for the next picker, the
            // visible text box, and the designer's image output path.
            FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = folder;
            uxPrintDir.Text = folder;
            FlowMasterDataContext.PreferenceManager.Layout.Designer.ImageOutputFolderPath = folder;
        }

        private void uxPrintToImage_Checked(object sender, RoutedEventArgs e)
        {
            // Only the button that is now checked writes its destination value.
            if (uxPrintToImage.IsChecked == true)
            {
                FlowMasterDataContext.PreferenceManager.Layout.Designer.PrintDestination = 1;
            }
        }

        private void uxPrintToPrinter_Checked(object sender, RoutedEventArgs e)
        {
            if (uxPrintToPrinter.IsChecked == true)
            {
                FlowMasterDataContext.PreferenceManager.Layout.Designer.PrintDestination = 0;
            }
        }

        private void uxPrinterSetup_Clicked(object sender, RoutedEventArgs e)
        {
            // Printer settings go to the shared dialog held by PrintSettingsRepository, not to
            // this control's preferences, and the dialog's result is not used here.
            PrintSettingsRepository.PrintDialog.ShowDialog();
        }

        private void uxOk_Click(object sender, RoutedEventArgs e)
        {
            // Persist all changes
            FlowMasterDataContext.SubmitChanges();
            FlowMasterDataContext.SavePreferences();

            // When the control is not hosted in a Window there is nothing to close, but the
            // changes are already saved by this point.
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow == null)
            {
                return;
            }

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            parentWindow.DialogResult = true;
        }
    }
}
