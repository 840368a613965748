namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// PaymentMethodID values of a subject order's checkout, matching the PaymentMethod rows of the
    /// master database.
    /// </summary>
    public enum CheckoutPaymentMethodIDValues
    {
        Check = 2,

        CreditCardNow = 3
    }
}
