// Part of the ComponentOne Preview stand-in (internal): the settings a cell or object ends up with,
// each taken from the first style of a chain that sets it.
using System.Linq;

namespace C1.C1Preview
{
	internal class ResolvedStyle
	{
		internal string FontName;
		internal double FontSize;
		internal bool Bold;
		internal bool Underline;
		internal AlignHorzEnum AlignHorz;
		internal AlignVertEnum AlignVert;
		internal uint BackColor;
		internal LineDef GridLines;
		internal Unit PaddingLeft;
		internal Unit PaddingTop;
		internal Unit PaddingRight;
		internal Unit PaddingBottom;

		/// <summary>The settings of the first style in the chain that sets each (null entries are skipped).</summary>
		internal static ResolvedStyle Resolve(params Style[] chain)
		{
			Style[] styles = chain.Where(s => s != null).ToArray();
			return new ResolvedStyle
			{
				FontName = styles.Select(s => s.FontName).FirstOrDefault(v => v != null) ?? "Tahoma",
				FontSize = styles.Select(s => s.FontSize).FirstOrDefault(v => v.HasValue) ?? 9,
				Bold = styles.Select(s => s.FontBoldValue).FirstOrDefault(v => v.HasValue) ?? false,
				Underline = styles.Select(s => s.FontUnderlineValue).FirstOrDefault(v => v.HasValue) ?? false,
				AlignHorz = styles.Select(s => s.TextAlignHorzValue).FirstOrDefault(v => v.HasValue) ?? AlignHorzEnum.Left,
				AlignVert = styles.Select(s => s.TextAlignVertValue).FirstOrDefault(v => v.HasValue) ?? AlignVertEnum.Top,
				BackColor = styles.Select(s => s.BackColor).FirstOrDefault(v => v != 0),
				GridLines = styles.Select(s => s.GridLines.All).FirstOrDefault(v => v != null),
				PaddingLeft = styles.Select(s => s.Padding.LeftValue).FirstOrDefault(v => v.HasValue) ?? Unit.FromInches(0),
				PaddingTop = styles.Select(s => s.Padding.TopValue).FirstOrDefault(v => v.HasValue) ?? Unit.FromInches(0),
				PaddingRight = styles.Select(s => s.Padding.RightValue).FirstOrDefault(v => v.HasValue) ?? Unit.FromInches(0),
				PaddingBottom = styles.Select(s => s.Padding.BottomValue).FirstOrDefault(v => v.HasValue) ?? Unit.FromInches(0)
			};
		}
	}
}
