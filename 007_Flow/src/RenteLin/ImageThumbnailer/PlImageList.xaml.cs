/*
 * Shows thumbnails in inner ListBoxes while presenting one selection for the whole control. Every
 * selection change, whether from a ListBox or from setting SelectedItem or SelectedIndex, goes
 * through ListBox_PlSelectionChanged. That method clears the previous ListBox, records the data
 * item and raises SelectionChanged.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using RenteLin.ImageCore;
using System.Collections.Generic;

namespace RenteLin.ImageThumbnailer
{
  /// <summary>
  /// A user control for displaying a virtualized grid of image thumbnails.
  /// </summary>
  public partial class PlImageList : UserControl
  {
    #region Protected Variables
    protected object _selectedItem;


    #endregion

    #region Constructors
    public PlImageList()
    {
      SelectedListBox = null;
      SelectedItem = null;

      InitializeComponent();
    }
    #endregion

    #region Dependency property

    public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.Register(
                "SelectionChanged", typeof(SelectionChangedEventHandler), typeof(PlImageList));

    #endregion

    #region Events
    public event PlSelectionChangedEventHandler SelectionChanged;
    #endregion

    #region Protected/Private Properties
    protected ListBox SelectedListBox { get; set; }
    #endregion

    #region Public Properties
    public object SelectedItem
    {
      get
      {
        return _selectedItem;
      }
      set
      {
        if (value == _selectedItem)
        {
          return;
        }
        // Null clears the selection without raising anything. A non-null value takes the
        // user-selection path with this control as sender, so the recorded ListBox loses its
        // selection but is not replaced.
        if (value == null)
        {
          _selectedItem = null;
        }


        if (value != null)
        {
          ListBox_PlSelectionChanged(this, new PlSelectionChangedEventArgs(new ArrayList(), new ArrayList() { value }));
        }
      }
    }

    public int SelectedIndex
    {
      get
      {
        IList list = DataContext as IList;
        // IndexOf gives -1 when the item is not in the list, and a DataContext that is not an
        // IList also yields -1.
        return list != null ? list.IndexOf(SelectedItem) : -1;
      }
      set
      {
        IList list = DataContext as IList;
        if (list != null && value >= 0 && value < list.Count)
        {
          SelectedItem = (DataContext as IList)[value];
        }
      }
    }
    #endregion

    #region Event Handlers
    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

      ListBox_PlSelectionChanged(sender, new PlSelectionChangedEventArgs(e.RemovedItems, e.AddedItems));

    }

    /// <summary>
    /// Keeps a single selection across all inner ListBoxes: clears the ListBox last recorded when it is not the sender,
    /// records the new one and raises SelectionChanged with the old and new items.
    /// </summary>
    private void ListBox_PlSelectionChanged(object sender, PlSelectionChangedEventArgs e)
    {
      // An event with nothing added, such as a pure deselection, ends here without raising
      // SelectionChanged.
      if (e.AddedItems.Count == 0)
      {
        return;
      }

      ArrayList removedItems = new ArrayList();
      ArrayList addedItems = new ArrayList();

      if (SelectedListBox != null)
      {
        // The previously recorded item is reported as removed only once a ListBox has been
        // recorded, so the first selection reports nothing removed.
        removedItems.Add(SelectedItem);
        if (SelectedListBox != sender)
        {
          SelectedListBox.SelectedItem = null;
        }
      }
      if (sender is ListBox)
      {
        SelectedListBox = sender as ListBox;

      }

      object item;
      // Only the first added item counts; a ListBoxItem container is resolved to the data held by
      // its DataHolderControl, which may be null.
      if (e.AddedItems[0] is ListBoxItem)
      {
        item = GetListBoxObjectDataItem(e.AddedItems[0] as ListBoxItem);
      }
      else
      {
        item = e.AddedItems[0];
      }

      addedItems.Add(item);
      _selectedItem = item;

      if (SelectionChanged != null)
      {
        SelectionChanged(this, new PlSelectionChangedEventArgs(removedItems, addedItems));
      }

    }

    protected object GetListBoxObjectDataItem(ListBoxItem lbi)
    {

      // Expects the container's content to be a StackPanel. The last DataHolderControl among its
      // children wins, and null is returned when either is missing.
      StackPanel sp = lbi.Content as StackPanel;
      if (sp == null)
      {
        return null;
      }
      DataHolderControl dhc = null;
      foreach (UIElement element in sp.Children)
      {
        if (element is DataHolderControl)
          dhc = element as DataHolderControl;
      }
      if (dhc == null)
      {
        return null;
      }

      return dhc.DataContext;
    }

    #endregion

  }
}
