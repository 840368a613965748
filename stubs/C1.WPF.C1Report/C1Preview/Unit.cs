// Stand-in for ComponentOne Preview: C1.C1Preview.Unit, a length as written ("216mm", "100%", a
// number of inches) or Auto. It is kept as written, not measured.
using System.Globalization;

namespace C1.C1Preview
{
	public struct Unit
	{
		private readonly string _text;

		private Unit(string text)
		{
			_text = text;
		}

		public static Unit Auto
		{
			get { return new Unit("auto"); }
		}

		public static explicit operator Unit(double value)
		{
			return new Unit(value.ToString(CultureInfo.InvariantCulture));
		}

		public static explicit operator Unit(string text)
		{
			return new Unit(text);
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
