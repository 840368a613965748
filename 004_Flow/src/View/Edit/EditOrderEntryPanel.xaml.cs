using System.Windows.Controls;
using Flow.Controller.Catalog;

namespace Flow.View.Edit
{
    /// <summary>
    /// The Order Entry tab of the Edit screen; the order entry controller it is given runs its
    /// order entry panel.
    /// </summary>
    public partial class EditOrderEntryPanel : UserControl
    {
        private OrderEntryController _orderEntryController;

        public OrderEntryController OrderEntryController
        {
            get { return _orderEntryController; }
            set
            {
                if (value != null)
                {
                    value.Main(this.OrderEntryPanel);
                }
                _orderEntryController = value;
            }
        }

        public EditOrderEntryPanel()
        {
            InitializeComponent();
        }
    }
}
