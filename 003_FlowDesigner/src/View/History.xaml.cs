using System.Windows.Controls;

namespace Flow.Designer.View
{
    /// <summary>
    /// Interaction logic for History.xaml
    /// </summary>
    public partial class History : UserControl
    {
        /// <summary>
        /// Code-behind only initialises the XAML.
        /// </summary>
        public History()
        {
            InitializeComponent();
        }
    }
}
