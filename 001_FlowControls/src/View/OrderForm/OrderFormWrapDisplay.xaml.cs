using System.Windows.Controls;

namespace Flow.Controls.View.OrderForm
{
    /// <summary>
    /// Space for an order form in the group approval dialog. The dialog keeps it collapsed and sets
    /// nothing on it, so it holds an empty grid.
    /// </summary>
    public partial class OrderFormWrapDisplay : UserControl
    {
        public OrderFormWrapDisplay()
        {
            InitializeComponent();
        }
    }
}
