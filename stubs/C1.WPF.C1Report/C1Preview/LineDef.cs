// Stand-in for ComponentOne Preview: C1.C1Preview.LineDef, a line's width, colour and dash style.
using System.Drawing.Drawing2D;
using Color = System.Windows.Media.Color;

namespace C1.C1Preview
{
	public class LineDef
	{
		public LineDef(Unit width, Color color)
			: this(width, color, DashStyle.Solid)
		{
		}

		public LineDef(Unit width, Color color, DashStyle dashStyle)
		{
			Width = width;
			Color = color;
			DashStyle = dashStyle;
		}

		public Unit Width { get; private set; }

		public Color Color { get; private set; }

		public DashStyle DashStyle { get; private set; }
	}
}
