/*
 * Serializable holder for one credit card type description, set via constructor or property.
 */
using System;

namespace Flow.Schema.LinqModel.DataContext
{
	[Serializable]
	public class CreditCardType
	{
		public CreditCardType () { }

		public CreditCardType (string creditCardTypeDesc)
		{
			CreditCardTypeDesc = creditCardTypeDesc;
		}

		public string CreditCardTypeDesc { get; set; }
	}
}
