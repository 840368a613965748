/*
 * Supplies the shared args that OrderShippingOption's generated SendPropertyChanging raises.
 */
using System;

namespace Flow.Schema.LinqModel.DataContext
{
    public partial class OrderShippingOption
    {
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
    }
}
