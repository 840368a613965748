// Stand-in for ComponentOne Preview: C1.C1Preview.Unit, a length with its unit. Numbers without a
// unit are inches (the document's default unit); strings may end in "mm", "cm", "in", "pt" or "%",
// or be "auto".
using System;
using System.Globalization;

namespace C1.C1Preview
{
	public struct Unit
	{
		internal enum Kind
		{
			Inch,
			Auto,
			Percent
		}

		private readonly double _value;
		private readonly Kind _kind;

		private Unit(double value, Kind kind)
		{
			_value = value;
			_kind = kind;
		}

		public static Unit Auto
		{
			get { return new Unit(0, Kind.Auto); }
		}

		internal bool IsAuto
		{
			get { return _kind == Kind.Auto; }
		}

		internal bool IsPercent
		{
			get { return _kind == Kind.Percent; }
		}

		/// <summary>The length in inches (0 for auto), or the percentage for a percent unit.</summary>
		internal double Value
		{
			get { return _value; }
		}

		internal static Unit FromInches(double inches)
		{
			return new Unit(inches, Kind.Inch);
		}

		public static explicit operator Unit(double inches)
		{
			return new Unit(inches, Kind.Inch);
		}

		public static explicit operator Unit(string text)
		{
			string s = text.Trim().ToLowerInvariant();
			if (s == "auto")
			{
				return Auto;
			}
			string[] suffixes = { "%", "mm", "cm", "in", "pt" };
			double[] factors = { 1, 1 / 25.4, 1 / 2.54, 1, 1 / 72.0 };
			for (int i = 0; i < suffixes.Length; i++)
			{
				if (s.EndsWith(suffixes[i], StringComparison.Ordinal))
				{
					double number = double.Parse(s.Substring(0, s.Length - suffixes[i].Length), CultureInfo.InvariantCulture);
					return new Unit(number * factors[i], i == 0 ? Kind.Percent : Kind.Inch);
				}
			}
			return new Unit(double.Parse(s, CultureInfo.InvariantCulture), Kind.Inch);
		}
	}
}
