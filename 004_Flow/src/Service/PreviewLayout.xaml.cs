using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using NLog;

namespace Flow.Service
{
    /// <summary>
    /// Shows the first layout of an auto-print run before it goes to the printer: true prints,
    /// false stops the run.
    /// </summary>
    public partial class PreviewLayout : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public PreviewLayout(byte[] png)
        {
            InitializeComponent();
            var bmp = new BitmapImage();
            using (var ms = new MemoryStream(png))
            {
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
            }
            imgLayout.Source = bmp;
        }

        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Layout preview accepted");
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Layout preview declined");
            DialogResult = false;
        }
    }
}
