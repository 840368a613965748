/*
 * Carries the removed and added items of a PlImageList selection change as settable lists.
 */
using System;
using System.Collections;

namespace RenteLin.ImageThumbnailer
{
  public class PlSelectionChangedEventArgs : EventArgs
  {
    public IList RemovedItems { get; set; }

    public IList AddedItems { get; set; }

    public PlSelectionChangedEventArgs(IList removedItems, IList addedItems)
    {
      RemovedItems = removedItems;
      AddedItems = addedItems;
    }
  }
}
