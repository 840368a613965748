// Stand-in for AvalonDock 1.x: AvalonDock.ResizingPanel.
// A plain panel that lays its children side by side (Orientation) without splitters. A child's
// ResizeWidth (attached) fixes its width in a horizontal panel when absolute, or weights its share
// of the rest when a star value (the default is 1*). Children that are not Visible take no space.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
	public class ResizingPanel : Panel
	{
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
			"Orientation", typeof(Orientation), typeof(ResizingPanel),
			new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public static readonly DependencyProperty ResizeWidthProperty = DependencyProperty.RegisterAttached(
			"ResizeWidth", typeof(GridLength), typeof(ResizingPanel),
			new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), FrameworkPropertyMetadataOptions.AffectsParentMeasure));

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public static GridLength GetResizeWidth(DependencyObject element)
		{
			return (GridLength)element.GetValue(ResizeWidthProperty);
		}

		public static void SetResizeWidth(DependencyObject element, GridLength value)
		{
			element.SetValue(ResizeWidthProperty, value);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			double[] lengths = Split(Orientation == Orientation.Horizontal ? availableSize.Width : availableSize.Height);
			double across = 0, along = 0;
			for (int i = 0; i < InternalChildren.Count; i++)
			{
				UIElement child = InternalChildren[i];
				Size size = Orientation == Orientation.Horizontal
					? new Size(lengths[i], availableSize.Height)
					: new Size(availableSize.Width, lengths[i]);
				child.Measure(child.Visibility == Visibility.Visible ? size : new Size(0, 0));
				if (child.Visibility != Visibility.Visible)
				{
					continue;
				}
				Size desired = child.DesiredSize;
				if (Orientation == Orientation.Horizontal)
				{
					along += desired.Width;
					across = Math.Max(across, desired.Height);
				}
				else
				{
					along += desired.Height;
					across = Math.Max(across, desired.Width);
				}
			}
			return Orientation == Orientation.Horizontal ? new Size(along, across) : new Size(across, along);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			bool horizontal = Orientation == Orientation.Horizontal;
			double[] lengths = Split(horizontal ? finalSize.Width : finalSize.Height);
			double offset = 0;
			for (int i = 0; i < InternalChildren.Count; i++)
			{
				UIElement child = InternalChildren[i];
				if (child.Visibility != Visibility.Visible)
				{
					child.Arrange(new Rect(0, 0, 0, 0));
					continue;
				}
				child.Arrange(horizontal
					? new Rect(offset, 0, lengths[i], finalSize.Height)
					: new Rect(0, offset, finalSize.Width, lengths[i]));
				offset += lengths[i];
			}
			return finalSize;
		}

		// Length of each child along the orientation: absolute ResizeWidth values first (horizontal
		// only), the rest shared by star weight. With an infinite length every visible child gets it.
		private double[] Split(double total)
		{
			int count = InternalChildren.Count;
			double[] lengths = new double[count];
			double fixedSum = 0, starSum = 0;
			for (int i = 0; i < count; i++)
			{
				UIElement child = InternalChildren[i];
				if (child.Visibility != Visibility.Visible)
				{
					continue;
				}
				GridLength length = Orientation == Orientation.Horizontal ? GetResizeWidth(child) : new GridLength(1, GridUnitType.Star);
				if (length.IsAbsolute)
				{
					lengths[i] = length.Value;
					fixedSum += length.Value;
				}
				else
				{
					lengths[i] = -(length.IsStar ? length.Value : 1);
					starSum -= lengths[i];
				}
			}
			double rest = double.IsInfinity(total) ? double.PositiveInfinity : Math.Max(0, total - fixedSum);
			for (int i = 0; i < count; i++)
			{
				if (lengths[i] < 0)
				{
					lengths[i] = double.IsInfinity(rest) ? rest : rest * -lengths[i] / starSum;
				}
				else if (!double.IsInfinity(total) && fixedSum > total && fixedSum > 0)
				{
					lengths[i] = lengths[i] * total / fixedSum;
				}
			}
			return lengths;
		}
	}
}
