/*
 * Aligns a set of layout items to the last item in the array, along one edge or one center line.
 * Each public method supplies a delegate that computes a new Location from the base item's
 * rectangle and the item's rectangle. AlignItems applies that delegate to every other item. Sizes
 * never change, and only X or only Y moves.
 */
using System.Windows;
using Flow.Designer.Model;

namespace Flow.Designer.Lib.SurfaceUi
{
	public class LayoutItemAligner
	{
		public delegate Rect AlignmentProcessDelegate(Rect baseLocation, Rect itemLocation);

		public void AlignLefts(ILayoutItem[] items)
		{
			AlignItems(items, delegate(Rect baseLocation, Rect itemLocation)
				{
					return new Rect(
						baseLocation.X,
						itemLocation.Y,
						itemLocation.Width,
						itemLocation.Height);
				});
		}
		public void AlignRights(ILayoutItem[] items)
		{
			AlignItems(items, delegate(Rect baseLocation, Rect itemLocation)
			{
				// Right edges match: base X 100, base width 50 and item width 20 give X 130.
				return new Rect(
					baseLocation.X + baseLocation.Width - itemLocation.Width,
					itemLocation.Y,
					itemLocation.Width,
					itemLocation.Height);
			});
		}
		public void AlignHMiddles(ILayoutItem[] items)
		{
			AlignItems(items, delegate(Rect baseLocation, Rect itemLocation)
			{
				// Centers match: base X 100, base width 50 and item width 20 give X 115.
				return new Rect(
					baseLocation.X + (baseLocation.Width / 2) - (itemLocation.Width / 2),
					itemLocation.Y,
					itemLocation.Width,
					itemLocation.Height);
			});
		}
		public void AlignTops(ILayoutItem[] items)
		{
			AlignItems(items, delegate(Rect baseLocation, Rect itemLocation)
			{
				return new Rect(
					itemLocation.X,
					baseLocation.Y,
					itemLocation.Width,
					itemLocation.Height);
			});
		}
		public void AlignBottoms(ILayoutItem[] items)
		{
			AlignItems(items, delegate(Rect baseLocation, Rect itemLocation)
			{
				return new Rect(
					itemLocation.X,
					baseLocation.Y + baseLocation.Height - itemLocation.Height,
					itemLocation.Width,
					itemLocation.Height);
			});
		}
		public void AlignVMiddles(ILayoutItem[] items)
		{
			AlignItems(items, delegate(Rect baseLocation, Rect itemLocation)
			{
				return new Rect(
					itemLocation.X,
					baseLocation.Y + (baseLocation.Height / 2) - (itemLocation.Height / 2),
					itemLocation.Width,
					itemLocation.Height);
			});
		}

		private void AlignItems(ILayoutItem[] items, AlignmentProcessDelegate alignProcess)
		{
			// Null, empty and single-item arrays are left untouched.
			if (items == null || items.Length <= 1) return;

			// The last element is the reference and never moves. Items are compared by reference,
			// so any repeated entry of that same item is skipped too.
			var baseItem = items[items.Length - 1];
			foreach (var item in items)
			{
				if (item != baseItem)
				{
					item.Location = alignProcess(baseItem.Location, item.Location);
				}
			}
		}
	}
}
