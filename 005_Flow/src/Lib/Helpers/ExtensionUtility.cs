using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Flow.Lib.Helpers
{
    /// <summary>
    /// String and XML helpers, called both as extension methods and as ExtensionUtility.X(...).
    /// </summary>
    public static class ExtensionUtility
    {
        /// <summary>
        /// The first length characters, or the whole string when it is shorter.
        /// </summary>
        public static string Left(this string value, int length)
        {
            if (value == null)
                return null;
            return value.Length <= length ? value : value.Substring(0, Math.Max(0, length));
        }

        /// <summary>
        /// The last length characters, or the whole string when it is shorter.
        /// </summary>
        public static string Right(this string value, int length)
        {
            if (value == null)
                return null;
            return value.Length <= length ? value : value.Substring(value.Length - Math.Max(0, length));
        }

        /// <summary>
        /// The number with leading zeros to the given width: 42.ZeroPad(5) is "00042".
        /// </summary>
        public static string ZeroPad(this int value, int width)
        {
            return value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
        }

        /// <summary>
        /// The file name without folder and extension: "C:\p\1234.sdf" gives "1234".
        /// </summary>
        public static string GetFileNameRoot(this string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Splits on a whole string rather than on single characters; empty parts are kept.
        /// </summary>
        public static string[] Split(string value, string separator)
        {
            return value.Split(new[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// An amount with two decimals after the currency symbol: 1234.5m gives "$1,234.50",
        /// -3m gives "-$3.00".
        /// </summary>
        public static string CurrencyFormat(this decimal value, string currencySymbol)
        {
            string amount = Math.Abs(value).ToString("#,##0.00", CultureInfo.InvariantCulture);
            return (value < 0 ? "-" : "") + currencySymbol + amount;
        }

        /// <summary>
        /// Every word with a capital first letter and the rest lower case: "mary o'NEIL" gives
        /// "Mary O'neil".
        /// </summary>
        public static string ToProperCase(this string value)
        {
            if (value == null)
                return null;
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value.ToLower());
        }

        /// <summary>
        /// Control characters of a barcode scanner's sequence made readable: carriage return,
        /// line feed and tab as \r, \n and \t, others as \xHH (e.g. "\x02").
        /// </summary>
        public static string BarcodeEscape(this string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\r': escaped.Append("\\r"); break;
                    case '\n': escaped.Append("\\n"); break;
                    case '\t': escaped.Append("\\t"); break;
                    default:
                        if (Char.IsControl(c))
                            escaped.Append("\\x").Append(((int)c).ToString("X2"));
                        else
                            escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// The attribute's value trimmed, with runs of white space made one space; null for a
        /// missing attribute.
        /// </summary>
        public static string NormalizeXAttribute(this XAttribute attribute)
        {
            if (attribute == null)
                return null;
            return String.Join(" ", attribute.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// As NormalizeXAttribute, cut to at most maxLength characters.
        /// </summary>
        public static string NormalizeXAttribute(this XAttribute attribute, int maxLength)
        {
            return NormalizeXAttribute(attribute).Left(maxLength);
        }

        /// <summary>
        /// Sets the attribute on the element (replacing one of the same name). Names that are not
        /// valid XML names (a field called "First Name") are encoded ("First_x0020_Name"); a null
        /// value is written as an empty string.
        /// </summary>
        public static void AddNewXAttribute(this XElement element, string name, object value)
        {
            element.SetAttributeValue(XmlConvert.EncodeLocalName(name), value ?? "");
        }
    }
}
