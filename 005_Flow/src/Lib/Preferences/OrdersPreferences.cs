using System.Collections.ObjectModel;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Lib.Preferences
{
    public class OrdersPreferences
    {
        public OrdersPreferences()
        {
            CreditCardTypeCollection = new ObservableCollection<CreditCardType>();
        }

        /// <summary>
        /// The card types offered for payments in order entry.
        /// </summary>
        public ObservableCollection<CreditCardType> CreditCardTypeCollection { get; set; }
    }
}
