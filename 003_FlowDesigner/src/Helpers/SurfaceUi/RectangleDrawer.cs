/*
 * Defines a class with only an empty parameterless constructor and no other members.
 */
using System.Windows.Controls;

namespace Flow.Designer.Helpers.SurfaceUi
{
	public class RectangleDrawer
	{
		public RectangleDrawer()
		{
		}


	}
}
