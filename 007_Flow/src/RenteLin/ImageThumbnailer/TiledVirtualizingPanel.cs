/*
 * Lays items out as a grid of square cells of side ChildSize and creates containers only for cells
 * that fall in the viewport, handling its own scrolling through IScrollInfo. Each measure pass
 * recomputes extent and viewport, derives the visible index range from the offset, realizes those
 * containers through the generator and removes all others. Arrange places each realized child at
 * its absolute grid cell. Scrolling moves the whole panel with a TranslateTransform set to minus
 * the offset, then triggers a new measure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;


namespace RenteLin.ImageThumbnailer
{
  /// <summary>
  ///  IScrollInfo implementation
  /// </summary>
  public class TiledVirtualizingPanel : VirtualizingPanel, IScrollInfo
  {
    #region Protected Properties


    private Orientation _scrollOrientation;
    private ScrollViewer _owner;
    private bool _canHScroll = false;
    private bool _canVScroll = false;
    private Point _offset;
    private TranslateTransform _trans = new TranslateTransform();

    #endregion


    #region IScrollInfo Implementation

    private Size _extent = new Size(0, 0);
    private Size _viewport = new Size(0, 0);


    public TiledVirtualizingPanel()
    {
      // Children are arranged in extent coordinates; this transform, shifted by the Set*Offset
      // methods, is what moves them into view.
      this.RenderTransform = _trans;
    }

    /// <summary> ///
    /// Size of Child Item. we use this to determine the number of cells per row depending on the width/height.  
    /// </summary> ///
    public double ChildSize
    {
      get
      {
        return (double)GetValue(ChildSizeProperty);
      }
      set
      {
        SetValue(ChildSizeProperty, value);
      }
    }

    protected override Size MeasureOverride(Size availableSize)
    {

      // Runs first so that GetVisibleRange reads this pass's extent and viewport.
      UpdateScrollInfo(availableSize);

      int firstVisibleItemIndex, lastVisibleItemIndex;
      GetVisibleRange(out firstVisibleItemIndex, out lastVisibleItemIndex);

      UIElementCollection children = this.InternalChildren;
      IItemContainerGenerator generator = this.ItemContainerGenerator;

      GeneratorPosition startPos = generator.GeneratorPositionFromIndex(firstVisibleItemIndex);


      // Offset 0 means the first visible item already has a container at Index. Otherwise the
      // position points past the realized child at Index, so a new container belongs at Index + 1.
      int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;
      using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
      {
        for (int itemIndex = firstVisibleItemIndex; itemIndex <= lastVisibleItemIndex; ++itemIndex, ++childIndex)
        {
          bool newlyRealized;

          // Get or create the child
          UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
          // Only new containers need inserting into InternalChildren and preparing; reused ones
          // already sit in place.
          if (newlyRealized)
          {
            // Figure out if we need to insert the child at the end or somewhere in the middle
            if (childIndex >= children.Count)
            {
              base.AddInternalChild(child);
            }
            else
            {
              base.InsertInternalChild(childIndex, child);
            }
            generator.PrepareItemContainer(child);
          }

          // Measurements will depend on layout algorithm
          child.Measure(GetChildSize());
        }
      }

      // With no items the range ends at -1, so nothing is generated and every realized child is
      // removed here.
      CleanUpItems(firstVisibleItemIndex, lastVisibleItemIndex);

      return availableSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      IItemContainerGenerator generator = this.ItemContainerGenerator;

      // Recomputed with the final size, which may differ from the size given to measure.
      UpdateScrollInfo(finalSize);

      for (int i = 0; i < this.Children.Count; i++)
      {
        UIElement child = this.Children[i];

        // Map the child offset to an item offset
        int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));

        ArrangeChild(itemIndex, child, finalSize);
      }
      return finalSize;
    }

    private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
    {
      UIElementCollection children = this.InternalChildren;
      IItemContainerGenerator generator = this.ItemContainerGenerator;

      // Walks backwards so that removing a child does not shift the indices still to be visited.
      // The generator and InternalChildren are trimmed at the same position so they stay aligned.
      for (int i = children.Count - 1; i >= 0; i--)
      {
        GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
        int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
        if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
        {
          generator.Remove(childGeneratorPos, 1);
          RemoveInternalChildRange(i, 1);
        }
      }
    }

    protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
    {
      // Containers for removed, replaced or moved items are dropped at once; other actions remove
      // no children here.
      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Remove:
        case NotifyCollectionChangedAction.Replace:
        case NotifyCollectionChangedAction.Move:
          RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
          break;
      }
    }

    #region Private Methods

    public Orientation ScrollOrientation
    {
      get
      {
        return _scrollOrientation;
      }
      set
      {
      }
    }

    /// <summary>
    /// Attached and defaulting to 200. A change re-runs measure and arrange, so cells per row,
    /// extent and positions are all recomputed.
    /// </summary>
    public static readonly DependencyProperty ChildSizeProperty = DependencyProperty.RegisterAttached("ChildSize", typeof(double), typeof(TiledVirtualizingPanel), new FrameworkPropertyMetadata(200.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    /// <summary>
    /// Determine the number of cells in the y direction if we can scroll vertically
    /// or the x direction if we can scroll horizontally.  
    /// </summary>
    public static readonly DependencyProperty ScrollOrientationProperty =
            DependencyProperty.Register("ScrollOrientation",
                typeof(Orientation), typeof(TiledVirtualizingPanel),
                new PropertyMetadata(Orientation.Vertical));


    /// <summary>
    /// Find the total scroll area from max width/height and number of cells. 
    /// </summary>
    /// <param name="availableSize"></param>
    /// <param name="itemCount"></param>
    /// <returns></returns>
    private Size CalculateExtent(Size availableSize, int itemCount)
    {
      int childrenPerRow;
      // Vertical: the width fixes the columns and the rows grow. For 23 items, width 650 and
      // ChildSize 200, 3 per row gives an extent of 600 by 200 × ceil(23/3) = 1600.
      if (ScrollOrientation == Orientation.Vertical)
      {
        childrenPerRow = CalculateChildrenPerRow(availableSize);

        // How many rows (total)?
        return new Size(childrenPerRow * ChildSize, ChildSize * Math.Ceiling((double)itemCount / childrenPerRow));

      }
      else
      {
        // Horizontal mirrors it: height 450 gives 2 per column, so 23 items need ceil(23/2) = 12
        // columns, an extent of 2400 by 400.
        int childrenPerCol = CalculateChildrenPerCol(availableSize);

        // How many columns (total)?
        return new Size(ChildSize * Math.Ceiling((double)itemCount / childrenPerCol), childrenPerCol * ChildSize);
      }
    }

    /// <summary>
    /// Get the range of children that are visible
    /// </summary>
    /// <param name="firstVisibleItemIndex"></param>
    /// <param name="lastVisibleItemIndex"></param>
    private void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
    {
      if (ScrollOrientation == Orientation.Vertical)
      {

        // The extent width is a whole number of cells, so the per-row count matches the measure
        // pass. With 3 per row, ChildSize 200, offset 250 and viewport height 500, first =
        // floor(250/200) × 3 = 3 and last = ceil(750/200) × 3 − 1 = 11.
        int childrenPerRow = CalculateChildrenPerRow(_extent);

        firstVisibleItemIndex = (int)Math.Floor(_offset.Y / ChildSize) * childrenPerRow;
        lastVisibleItemIndex = ((int)Math.Ceiling((_offset.Y + _viewport.Height) / ChildSize) * childrenPerRow) - 1;
      }
      else
      {
        int childrenPerRow = CalculateChildrenPerCol(_extent);

        firstVisibleItemIndex = (int)Math.Floor(_offset.X / ChildSize) * childrenPerRow;
        lastVisibleItemIndex = ((int)Math.Ceiling((_offset.X + _viewport.Width) / ChildSize) * childrenPerRow) - 1;
      }
      // A partly filled final row can push the last index past the items, so it is clamped to the
      // last item.
      ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
      int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

      if (lastVisibleItemIndex >= itemCount)
      {
        lastVisibleItemIndex = itemCount - 1;
      }
    }

    private Size GetChildSize()
    {
      return new Size(ChildSize, ChildSize);
    }

    private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
    {
      int row, col;


      if (ScrollOrientation == Orientation.Vertical)
      {
        // Row-major in the vertical branch: with 3 per row and ChildSize 200, item 7 sits at row
        // 2, column 1 and is arranged at (200, 400).
        int childrenPerRow = CalculateChildrenPerRow(finalSize);

        row = itemIndex / childrenPerRow;
        col = itemIndex % childrenPerRow;
      }
      else
      {
        // Column-major in the horizontal branch: items fill each column top to bottom before
        // moving right.
        int childrenPerCol = CalculateChildrenPerCol(finalSize);
        col = itemIndex / childrenPerCol;
        row = itemIndex % childrenPerCol;
      }

      child.Arrange(new Rect(col * ChildSize, row * ChildSize, ChildSize, ChildSize));
    }

    /// <summary>
    /// Determine number of cells per column given availableSize 
    /// if scrolling horizontally, of there is no height limit, display all children in one column.
    /// </summary>
    /// <param name="availableSize"></param>
    /// <returns></returns>
    private int CalculateChildrenPerCol(Size availableSize)
    {
      // If there is no height limit, display all children in one column.
      if (availableSize.Height == System.Double.PositiveInfinity)
      {
        // Children.Count counts realized containers only, not all items.
        return this.Children.Count;
      }
      if (ScrollOrientation == Orientation.Vertical)
      {
        return (int)Math.Ceiling((double)this.Children.Count / CalculateChildrenPerRow(availableSize));
      }
      else
      {
        return Math.Max(1, (int)Math.Floor(availableSize.Height / ChildSize));
      }
    }

    /// <summary>
    /// Determine the number of cells per row given availableSize 
    /// if scrolling vertically, of there is no width limit, display all children in one row.
    /// </summary>
    /// <param name="availableSize"></param>
    /// <returns></returns>
    private int CalculateChildrenPerRow(Size availableSize)
    {
      // If there is no width limit, display all children in one row.
      if (availableSize.Width == System.Double.PositiveInfinity)
      {
        return this.Children.Count;
      }
      // PerRow and PerCol each compute the count directly in the branch the other delegates from,
      // and both read the same orientation value, so their mutual calls end after one step.
      if (_scrollOrientation == Orientation.Vertical)
      {
        // Floors to whole cells and never goes below one: width 650 gives 3, and width 150 gives
        // 1.
        return Math.Max(1, (int)Math.Floor(availableSize.Width / ChildSize));
      }
      else
      {

        return (int)Math.Ceiling((double)this.Children.Count / CalculateChildrenPerCol(availableSize));
      }
    }

    private void UpdateScrollInfo(Size availableSize)
    {
      // See how many items there are
      ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
      // GetItemsOwner returns null unless the panel is an ItemsControl's items host, so this panel
      // must be used as one.
      int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

      Size extent = CalculateExtent(availableSize, itemCount);

      // The ScrollViewer is notified only when the extent or viewport actually changes.
      if (extent != _extent)
      {
        _extent = extent;
        if (_owner != null) _owner.InvalidateScrollInfo();
      }

      if (availableSize != _viewport)
      {
        _viewport = availableSize;
        if (_owner != null) _owner.InvalidateScrollInfo();
      }
    }

    public ScrollViewer ScrollOwner
    {
      get { return _owner; }
      set { _owner = value; }
    }

    public bool CanHorizontallyScroll
    {
      get { return _canHScroll; }
      set { _canHScroll = value; }
    }

    public bool CanVerticallyScroll
    {
      get { return _canVScroll; }
      set { _canVScroll = value; }
    }

    public double HorizontalOffset
    {
      get { return _offset.X; }
    }

    public double VerticalOffset
    {
      get { return _offset.Y; }
    }

    public double ExtentHeight
    {
      get { return _extent.Height; }
    }

    public double ExtentWidth
    {
      get { return _extent.Width; }
    }

    public double ViewportHeight
    {
      get { return _viewport.Height; }
    }

    public double ViewportWidth
    {
      get { return _viewport.Width; }
    }

    public void LineUp()
    {
      // Line steps move 10 device-independent units; page steps move one viewport.
      SetVerticalOffset(VerticalOffset - 10);
    }

    public void LineDown()
    {
      SetVerticalOffset(VerticalOffset + 10);
    }

    public void PageUp()
    {
      SetVerticalOffset(VerticalOffset - _viewport.Height);
    }

    public void PageDown()
    {
      SetVerticalOffset(VerticalOffset + _viewport.Height);
    }

    /// <summary>
    /// Wheel steps follow ScrollOrientation, so in the horizontal branch the vertical wheel scrolls
    /// sideways.
    /// </summary>
    public void MouseWheelUp()
    {
      if (ScrollOrientation == Orientation.Vertical)
      {
        SetVerticalOffset(VerticalOffset - 10);
      }
      else
      {
        SetHorizontalOffset(HorizontalOffset - 10);
      }
    }

    public void MouseWheelDown()
    {
      if (ScrollOrientation == Orientation.Vertical)
      {
        SetVerticalOffset(VerticalOffset + 10);
      }
      else
      {
        SetHorizontalOffset(HorizontalOffset + 10);
      }
    }

    public void LineLeft()
    {
      SetHorizontalOffset(HorizontalOffset - 10);
    }

    public void LineRight()
    {
      SetHorizontalOffset(HorizontalOffset + 10);
    }

    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
      return new Rect();
    }

    public void MouseWheelLeft()
    {
      throw new InvalidOperationException();
    }

    public void MouseWheelRight()
    {
      throw new InvalidOperationException();
    }

    public void PageLeft()
    {
      SetHorizontalOffset(HorizontalOffset - _viewport.Width);
    }

    public void PageRight()
    {
      SetHorizontalOffset(HorizontalOffset + _viewport.Width);
    }

    public void SetHorizontalOffset(double offset)
    {
      // Clamps into 0..extent − viewport, and pins the offset to 0 when the content fits.
      if (offset < 0 || _viewport.Width >= _extent.Width)
      {
        offset = 0;
      }
      else
      {
        if (offset + _viewport.Width >= _extent.Width)
        {
          offset = _extent.Width - _viewport.Width;
        }
      }

      _offset.X = offset;

      if (_owner != null)
        _owner.InvalidateScrollInfo();

      // Moving the panel by minus the offset shows content from the offset onward; the new measure
      // then realizes containers for the newly visible range.
      _trans.X = -offset;

      // Force us to realign our children
      InvalidateMeasure();
    }

    public void SetVerticalOffset(double offset)
    {
      // Same clamp vertically: with extent 1600 and viewport 500, a request of 1300 becomes 1100,
      // and any negative request becomes 0.
      if (offset < 0 || _viewport.Height >= _extent.Height)
      {
        offset = 0;
      }
      else
      {
        if (offset + _viewport.Height >= _extent.Height)
        {
          offset = _extent.Height - _viewport.Height;
        }
      }

      _offset.Y = offset;

      if (_owner != null)
        _owner.InvalidateScrollInfo();

      _trans.Y = -offset;

      // Force us to realign our children
      InvalidateMeasure();
    }
    #endregion
  }
}
#endregion
