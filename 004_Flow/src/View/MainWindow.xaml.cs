using System.Windows;

namespace Flow.View
{
    /// <summary>
    /// The program's window; all of it is the ApplicationPanel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(ApplicationPanel applicationPanel)
        {
            InitializeComponent();

            Content = applicationPanel;
        }
    }
}
