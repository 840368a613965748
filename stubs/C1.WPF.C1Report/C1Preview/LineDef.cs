// Stand-in for ComponentOne Preview: C1.C1Preview.LineDef, a line's width, colour and dash style
// (used for table grid lines; a zero width draws no line).
using System.Drawing.Drawing2D;

namespace C1.C1Preview
{
	public class LineDef
	{
		public LineDef(Unit width, System.Windows.Media.Color color)
			: this(width, color, DashStyle.Solid)
		{
		}

		public LineDef(Unit width, System.Windows.Media.Color color, DashStyle dashStyle)
		{
			Width = width;
			Argb = (uint)((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
			DashStyle = dashStyle;
		}

		internal Unit Width { get; private set; }

		internal uint Argb { get; private set; }

		internal DashStyle DashStyle { get; private set; }
	}
}
