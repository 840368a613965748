// Stand-in for ComponentOne Preview: a style's padding (Style.Padding). All sets the four sides;
// Top and Right set one side.
namespace C1.C1Preview
{
	public class PaddingDef
	{
		internal PaddingDef()
		{
		}

		public Unit All
		{
			set
			{
				LeftValue = value;
				TopValue = value;
				RightValue = value;
				BottomValue = value;
			}
		}

		public Unit Top
		{
			set { TopValue = value; }
		}

		public Unit Right
		{
			set { RightValue = value; }
		}

		internal Unit? LeftValue { get; private set; }

		internal Unit? TopValue { get; private set; }

		internal Unit? RightValue { get; private set; }

		internal Unit? BottomValue { get; private set; }
	}
}
