/*
 * Pairs a Layout with an observable selection of its items and raises "SelectedItems" notices both
 * when the collection is replaced and when it is edited in place. SelectedItem gives a single-item
 * view of the selection, and its setter wraps the clear-and-add in a suspend and resume of
 * "SelectedItems". MoveSelectedToFront and MoveSelectedToBack reorder Layout.LayoutItems while
 * "LayoutItems" notices are suspended, resuming once at the end.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace Flow.Designer.Model
{
    public class SelectableLayout : SuspendableNotifyPropertyChanged
    {
        protected Layout _layout;
        public Layout Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                _layout = value;
                OnPropertyChanged("Layout");
            }
        }

        protected ObservableCollection<ILayoutItem> _selectedItems;
        public ObservableCollection<ILayoutItem> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
                // The handler is attached to each new collection. Events from an earlier
                // collection are filtered out by the sender check in the handler.
                _selectedItems.CollectionChanged += _selectedItems_CollectionChanged;
            }
        }

        public void SelectItems(ILayoutItem[] items)
        {
            // The array is copied into a new collection, so later changes to the array do not
            // affect the selection.
            SelectedItems = new ObservableCollection<ILayoutItem>(new List<ILayoutItem> (items));
        }

        void _selectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the current collection raises a notice; a replaced collection no longer matches
            // sender.
            if(sender == _selectedItems)
            {
                OnPropertyChanged("SelectedItems");
            }
        }

        /// <summary>
        /// This is a shortcut. It sets/gets the SelectedItems to/from a single item.
        /// Setting it to null is the same as SelectedItems.Clear()
        /// </summary>
        public ILayoutItem SelectedItem
        {
            get
            {
                // Returns null both when nothing is selected and when several items are selected.
                if (SelectedItems.Count != 1) return null;
                return SelectedItems[0];
            }
            set
            {
                // Setting the only selected item again returns early with no notice.
                if (SelectedItems.Count == 1 && SelectedItems[0] == value) return;
                SuspendPropertyNotifying("SelectedItems");
                SelectedItems.Clear();
                if (value != null) SelectedItems.Add(value);
                ResumePropertyNotifying("SelectedItems", true);
            }
        }

        public SelectableLayout()
        {
            SelectedItems = new ObservableCollection<ILayoutItem>();
            // Both the selection and the layout exist from construction on, so the selection
            // members can be used without null checks.
            this.Layout = new Layout();
        }

        public void MoveSelectedToFront()
        {
            Layout.SuspendPropertyNotifying("LayoutItems");
            // The selection is snapshotted, so the moves below do not iterate the live collection.
            var selected = SelectedItems.ToArray();
            // Walking backwards and inserting each item at index 0 keeps the selection order at
            // the start of the list. For example, selecting [B, D] in [A, B, C, D] gives [B, D, A,
            // C].
            for (int i = selected.Length - 1; i >= 0; i--)
            {
                var item = selected[i];
                Layout.LayoutItems.Remove(item);
                Layout.LayoutItems.Insert(0, item);
            }
            Layout.ResumePropertyNotifying("LayoutItems", true);
        }

        public void MoveSelectedToBack()
        {
            this.Layout.SuspendPropertyNotifying("LayoutItems");
            var selected = SelectedItems.ToArray();

            // Appending in forward order keeps the selection order at the end of the list. For
            // example, selecting [B, D] in [A, B, C, D] gives [A, C, B, D].
            foreach (var item in selected)
            {
                Layout.LayoutItems.Remove(item);
                Layout.LayoutItems.Add(item);
            }
            this.Layout.ResumePropertyNotifying("LayoutItems", true);
        }
    }
}
