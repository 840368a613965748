/*
 * Limits typed input to an optional minus sign, digits and at most two decimal places, then
 * rewrites the text with exactly two places when focus leaves.
 */
using System.Globalization;
using System.Windows;

namespace Flow.Controls.Edit
{
	/// <summary>
	/// Summary description for DecimalTextBox.
	/// </summary>
    public class DecimalTextBox : ConstrainedTextBox<decimal?>
	{
        public DecimalTextBox()
		{
			Constraint = @"^-?\d*\.?\d{0,2}$";
			ExcludeSpace = true;
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
            decimal result;

            if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                // For example, "-3.5" becomes "-3.50"; text that fails to parse, including an
                // empty box or a lone "-", is cleared instead.
                Text = result.ToString("0.00", CultureInfo.InvariantCulture);
            }
            else
            {
                Text = null;
            }

			base.OnLostFocus(e);
		}
	}
}
