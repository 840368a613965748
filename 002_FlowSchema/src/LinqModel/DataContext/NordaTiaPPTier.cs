/*
 * Parses a comma-separated price string into volume pricing tiers and moves tier lists to and from
 * UTF-8 XML bytes. GetPricingTierList turns the string into NordaTiaPricingTier objects, sorts
 * them by minimum quantity, and closes each tier's range just below the next tier's minimum.
 * Serialize and Deserialize use XmlSerializer on NordaTiaPricingTierList. Each tier's properties
 * map to the attributes min, max and price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// One quantity band with its unit price, where both bounds are inclusive.
	/// </summary>
	public class NordaTiaPricingTier
	{
		[XmlAttribute("min")]
		public int MinQuantity { get; set; }
		
		[XmlAttribute("max")]
		public int MaxQuantity { get; set; }
		
		[XmlAttribute("price")]
		public decimal Price { get; set; }

        public NordaTiaPricingTier()
        {

        }

        /// <summary>
        /// A flat price with no quantity breaks, covering quantities 1 through Int32.MaxValue.
        /// </summary>
        public NordaTiaPricingTier(decimal price)
        {
            this.MinQuantity = 1;
            this.MaxQuantity = Int32.MaxValue;
            this.Price = price;
        }

        /// <summary>
        /// The upper bound starts open-ended, and GetPricingTierList later lowers it when a higher
        /// tier follows.
        /// </summary>
        public NordaTiaPricingTier(int minQuantity, decimal price)
        {
            this.MinQuantity = minQuantity;
            this.MaxQuantity = Int32.MaxValue;
            this.Price = price;
        }

		/// <summary>
		/// Both ends are inclusive, so with Min 5 and Max 9 the quantities 5 and 9 match and 10
		/// does not.
		/// </summary>
		public Boolean IsInRange(int quantity)
		{
            return MinQuantity <= quantity && quantity <= MaxQuantity;
		}

		/// <summary>
		/// Returns null for null or empty input, for an odd number of parts greater than one, and
		/// for a single part that is not a decimal.
		/// </summary>
		public static NordaTiaPricingTierList GetPricingTierList(String priceString)
		{
            if (String.IsNullOrEmpty(priceString))
                return null;

            IOrderedEnumerable<NordaTiaPricingTier> sortedTiers = null;
            var pricingTiers = new NordaTiaPricingTierList();
            
			// Because commas separate the parts, no price can use a comma as its decimal
			// separator.
			var priceStringArr = priceString.Split(new[]{','});

            if (priceStringArr.Length == 1)
            {
                decimal price;
                if (Decimal.TryParse(priceStringArr[0], out price))
                {
                    pricingTiers.Add(new NordaTiaPricingTier(price));

                    sortedTiers = pricingTiers.OrderBy(t => t.MinQuantity);
                }
            }
            else if (priceStringArr.Length % 2 != 1)
            {
                // Parts are read as pairs of minimum quantity and price, and any pair where either
                // value fails to parse is dropped without notice.
                for (int i = 0; i < priceStringArr.Length; i += 2)
                {
                    int minQty;
                    decimal price;

                    if (Int32.TryParse(priceStringArr[i], out minQty)
                                && Decimal.TryParse(priceStringArr[i + 1], out price))
                    {
                        pricingTiers.Add(new NordaTiaPricingTier(minQty, price));
                    }
                }

                // OrderBy is deferred, so each ElementAt call below sorts again, but it yields the
                // same tier objects held in pricingTiers.
                sortedTiers = pricingTiers.OrderBy(t => t.MinQuantity);

                //Calculate the max values
                for (int curIndex = 1; curIndex < sortedTiers.Count(); curIndex++)
                {
                    // For example, "1,10.00,5,8.50,10,7.00" gives the ranges 1–4, 5–9 and
                    // 10–Int32.MaxValue, and the last tier keeps its open upper bound.
                    sortedTiers.ElementAt(curIndex - 1).MaxQuantity = sortedTiers.ElementAt(curIndex).MinQuantity - 1;
                }
            }

            // An even-length input in which every pair failed to parse still returns an empty
            // list, not null.
            if (sortedTiers == null)
                return null;

			return new NordaTiaPricingTierList(sortedTiers);
		}

        /// <summary>
        /// The list is the root element and each tier is a child element carrying min, max and
        /// price attributes.
        /// </summary>
        public static byte[] Serialize(NordaTiaPricingTierList pricingTiers)
		{
            var serializer = new XmlSerializer(typeof(NordaTiaPricingTierList));
            var stream = new MemoryStream();
            var utf8 = new System.Text.UTF8Encoding();
            var writer = new XmlTextWriter(stream, utf8);
            serializer.Serialize(writer, pricingTiers);

            // ToArray copies only the bytes actually written to the stream.
            return stream.ToArray();
		}

        /// <summary>
        /// Returns null for null data, and also when the XML root is not a NordaTiaPricingTierList.
        /// </summary>
        public static NordaTiaPricingTierList Deserialize(byte[] data)
		{
            if (data == null)
                return null;

            var serializer = new XmlSerializer(typeof(NordaTiaPricingTierList));
            var reader = new XmlTextReader(new MemoryStream(data));
            // Input containing a DTD is rejected, and with no resolver no external resource is
            // fetched while reading.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;
            return serializer.Deserialize(reader) as NordaTiaPricingTierList;
		}
	}

    /// <summary>
    /// A named list type gives XmlSerializer a concrete root type for the tier collection.
    /// </summary>
    public class NordaTiaPricingTierList : List<NordaTiaPricingTier>
    {
        public NordaTiaPricingTierList()
        {
            
        }

        public NordaTiaPricingTierList(IEnumerable<NordaTiaPricingTier> pricingTiers)
            : base(pricingTiers)
        {

        }
    }
}
