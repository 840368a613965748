/*
 * Keeps a WPF-bindable ObservableCollection in step with a LINQ to SQL Table<T> or EntitySet<T>.
 * InsertItem, RemoveItem and ClearItems forward each change to the wrapped collection, and take
 * the Table path only when its runtime type is exactly Table<T>. Navigation through INavigable
 * runs on a lazily built ListCollectionView; its currency changes become CurrentItem and
 * CurrentOrdinalPosition notifications and the CurrentChanged event. An item from CreateNew is
 * held outside the list and reported as CurrentItem until CommitNew adds it or CancelNew drops it.
 * Lookups by description use reflection to find the property named after the type plus "Desc".
 */
using Flow.Lib;
using Flow.Lib.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// Position-based navigation contract; CurrentOrdinalPosition is the one-based form of
    /// CurrentPosition.
    /// </summary>
    public interface INavigable
    {
        int CurrentPosition { get; }
        int CurrentOrdinalPosition { get; set; }
        int AbsolutePosition { get; }
        int RecordCount { get; }

        bool IsFiltered { get; }

        void MoveCurrentToFirst();
        void MoveCurrentToPrevious();
        void MoveCurrentToNext();
        void MoveCurrentToLast();
        void MoveCurrentToPosition(int position);
        void MoveCurrentTo(object item);
    }

    public class FlowObservableCollection<T> : ObservableCollection<T>, INavigable where T : class, INotifyPropertyChanged, INotifyPropertyChanging, new()
    {
        /// <summary>
        /// Compared with the exact runtime type of the wrapped collection, so only a Table&lt;T&gt;
        /// itself, not a subclass, takes the Table branches.
        /// </summary>
        private static readonly Type GenericTableType = typeof(Table<T>);
        private static readonly Type GenericEntitySetType = typeof(EntitySet<T>);

        /// <summary>
        /// Stays null after the parameterless constructor, so that instance always takes the
        /// EntitySet branches.
        /// </summary>
        private Type _linqCollectionType;
        private Type _linqCollectionItemType;
        /// <summary>
        /// Filled lazily by the string indexer on its first use.
        /// </summary>
        private PropertyInfo _descPropertyInfo;
        /// <summary>
        /// Used only by ContainsDesc, which matches items on their description text.
        /// </summary>
        private FlowObservableCollectionItemComparer<T> _comparer;

        //////////////////////////////
        // PROPERTIES
        //////////////////////////////

        public T this[string itemDesc]
        {
            get
            {
                // The description property is looked up once and then cached in the two fields
                // above.
                if (_linqCollectionItemType == null)
                {
                    _linqCollectionItemType = typeof(T);
                    // The name is the type's own name plus "Desc"; for T = UserType this finds
                    // UserTypeDesc.
                    _descPropertyInfo = _linqCollectionItemType.GetProperty(_linqCollectionItemType.Name + "Desc");
                }

                // A linear scan in list order that returns the first item whose description text
                // equals itemDesc exactly.
                foreach (T item in this)
                {
                    if (_descPropertyInfo.GetValue(item, null).ToString() == itemDesc)
                    {
                        return item;
                    }
                }

                // Returns null when no item matches.
                return default(T);
            }
        }

        ///<summary>
        ///Currently unsaved new item
        ///</summary>
        public T NewItem
        {
            get
            {
                return _newItem;
            }
            protected set
            {
                _newItem = value;
                // The notification names CurrentItem because the CurrentItem getter returns the
                // pending new item ahead of the view's current item.
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentItem"));
            }
        }
        private T _newItem;

        ///<summary>
        ///The original LINQ collection
        ///</summary>
        public IEnumerable<T> LinqCollection
        {
            get
            {
                return _linqCollection;
            }
        }
        /// <summary>
        /// The LINQ collection that every insert, remove and clear made through this object is
        /// forwarded to.
        /// </summary>
        private IEnumerable<T> _linqCollection;

        ///<summary>
        ///The ListCollectionView
        ///</summary>
        public ListCollectionView View
        {
            get
            {
                // Built on first access and subscribed once, so the currency handlers are never
                // attached twice.
                if (_collectionView == null)
                {
                    _collectionView = new ListCollectionView(this);
                    _collectionView.CurrentChanging += new CurrentChangingEventHandler(CollectionView_CurrentChanging);
                    _collectionView.CurrentChanged += new EventHandler(CollectionView_CurrentChanged);
                }

                return _collectionView;
            }
        }
        private ListCollectionView _collectionView;

        ///<summary>
        ///The CollectionView with filter applied
        ///</summary>
        public ICollectionView FilteredView
        {
            get
            {
                if (_filteredCollectionView == null)
                {
                    // The default view is the one WPF bindings to this collection use. ApplyFilter
                    // filters this view, while the navigation members work on View.
                    _filteredCollectionView = CollectionViewSource.GetDefaultView(this);
                    _filteredCollectionView.CurrentChanging += new CurrentChangingEventHandler(CollectionView_CurrentChanging);
                    _filteredCollectionView.CurrentChanged += new EventHandler(CollectionView_CurrentChanged);
                }

                return _filteredCollectionView;
            }
        }
        private ICollectionView _filteredCollectionView;

        ///<summary>
        ///The current item in the collection
        ///</summary>
        public T CurrentItem
        {
            get
            {
                // While CreateNew has left an item pending, that item is reported as current even
                // though it is not in the list.
                if (NewItem != null)
                {
                    return NewItem;
                }

                return (T)View.CurrentItem;
            }
            set
            {
                // Null assignments are ignored, so the current item can't be cleared through this
                // setter.
                if (value != null)
                {
                    View.MoveCurrentTo(value);
                }
            }
        }


        ///<summary>
        ///Indicates whether or not the collection contains items
        ///</summary>
        public bool HasItems
        {
            get
            {
                // RecordCount reads View.Count, so this and IsEmpty count the items in View, not
                // in FilteredView.
                return this.RecordCount > 0;
            }
        }

        ///<summary>
        ///Indicates whether or not the collection is empty
        ///</summary>
        public bool IsEmpty
        {
            get
            {
                return this.RecordCount == 0;
            }
        }

        ///<summary>
        ///Indicates whether or not a filter is currently applied
        ///</summary>
        public bool IsFiltered
        {
            get
            {
                // Reading View builds it if needed, while FilteredView is checked only when it
                // already exists.
                return View.Filter != null || (_filteredCollectionView != null && _filteredCollectionView.Filter != null);
            }
        }

        //////////////////////////////
        // EVENTS
        //////////////////////////////

        ///<summary>
        ///Fired when the current item changes
        ///</summary>
        public event EventHandler<EventArgs<T>> CurrentChanged = delegate { };

        ///<summary>
        ///Fired when an item is about to be removed
        ///</summary>
        public event EventHandler<EventArgs<T>> RemovingItem = delegate { };

        ///<summary>
        ///Fired after an item is removed
        ///</summary>
        public event EventHandler ItemRemoved = delegate { };

        //////////////////////////////
        // CONSTRUCTOR
        //////////////////////////////

        public FlowObservableCollection()
        {
            // A fresh detached EntitySet is the target of forwarded changes until something else
            // is supplied.
            _linqCollection = new EntitySet<T>();
            _comparer = new FlowObservableCollectionItemComparer<T>();
        }

        /// <summary>
        /// The base constructor copies the items directly without calling InsertItem, so the
        /// initial items are not queued or added to linqCollection again.
        /// </summary>
        public FlowObservableCollection(IEnumerable<T> linqCollection) : base(linqCollection)
        {
            _linqCollection = linqCollection;
            // linqCollection must be a Table<T> or an EntitySet<T>, since InsertItem and
            // RemoveItem cast to one of the two.
            _linqCollectionType = _linqCollection.GetType();
            _comparer = new FlowObservableCollectionItemComparer<T>();
        }

        //////////////////////////////
        // EVENT HANDLERS
        //////////////////////////////

        protected virtual void CollectionView_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {

        }

        /// <summary>
        /// Both views route their currency changes here, so bindings and CurrentChanged subscribers
        /// learn of a move made through either view.
        /// </summary>
        protected virtual void CollectionView_CurrentChanged(object sender, EventArgs e)
        {
            SendPropertyChanged("CurrentItem");
            SendPropertyChanged("CurrentOrdinalPosition");

            // The event carries CurrentItem, which is the pending new item whenever one exists.
            CurrentChanged(this, new EventArgs<T>(CurrentItem));
        }

        //////////////////////////////
        // METHODS
        //////////////////////////////

        protected void SendPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        //////////////////////////////
        // ObservableCollection<T> overrides
        //////////////////////////////

        protected override void ClearItems()
        {
            // On the Table path every row of the table is queued for deletion, because the table
            // itself is enumerated, not just the rows held in this collection.
            if (_linqCollectionType == GenericTableType)
            {
                Table<T> table = (Table<T>)_linqCollection;

                table.DeleteAllOnSubmit(table);
            }
            else
            {
                // Any other collection type that is not an EntitySet is left untouched and only
                // the local list is cleared.
                EntitySet<T> entitySet = _linqCollection as EntitySet<T>;

                if (entitySet != null)
                {
                    entitySet.Clear();
                }
            }

            // Clearing raises neither the HasItems nor the RecordCount notification.
            base.ClearItems();
        }

        protected override void InsertItem(int index, T item)
        {
            // IsEmpty is read before the insert so that HasItems is announced only on the change
            // from zero to one item.
            bool wasEmpty = this.IsEmpty;

            base.InsertItem(index, item);

            if (wasEmpty)
            {
                SendPropertyChanged("HasItems");
            }
            // The item goes into the local list first and then into the LINQ collection; on a
            // Table it is queued for insert until the context submits.
            if (_linqCollectionType == GenericTableType)
            {
                ((Table<T>)_linqCollection).InsertOnSubmit(item);
            }
            else
            {
                ((EntitySet<T>)_linqCollection).Add(item);
            }
            
            // Clearing NewItem here also finishes CommitNew, whose new item reaches this method
            // through Add.
            this.NewItem = default(T);

            // For Some Reason, trying to set CurrentItem equal to item when item has been inserted
            // causes its PropertyChanged method to fire, which tries to update the FlowProject's
            // LastModifiedDateTime property, which is impossible in the middle of an insert. The
            // try/catch is there in case it fails for some other reason.
            try
            {
                this.CurrentItem = item;
            }
            catch (Exception)
            {
                
            }

            // RecordCount is announced after each insert so that position displays update.
            this.SendPropertyChanged("RecordCount");
        }

        protected override void RemoveItem(int index)
        {
            // The item is fetched before removal so it can be passed to RemovingItem and removed
            // from the LINQ collection.
            var item = this.ElementAt(index);
            
            // RemovingItem fires while the item is still in both collections.
            this.RemovingItem(this, new EventArgs<T>(item));

            if (_linqCollectionType == GenericTableType)
            {
                ((Table<T>)_linqCollection).DeleteOnSubmit(item);
            }
            else
            {
                ((EntitySet<T>)_linqCollection).Remove(item);
            }

            base.RemoveItem(index);

            this.ItemRemoved(this, new System.EventArgs());

            // After a removal the current position becomes the removed index, or the last item
            // when that index is now past the end. For example, removing index 4 of 5 items leaves
            // 4, and position 4 moves to the last item at 3.
            if (this.IsEmpty)
            {
                this.SendPropertyChanged("HasItems");
            }
            else
            {
                this.MoveCurrentToPosition(index);
            }

            this.SendPropertyChanged("RecordCount");
        }

        //////////////////////////////
        // PUBLIC METHODS
        //////////////////////////////

        public virtual void CreateNew()
        {
            // The new item stays outside the list, so it is neither counted nor queued until
            // CommitNew.
            this.NewItem = new T();
        }

        public virtual void CancelNew()
        {
            this.NewItem = default(T);
        }

        public virtual void CommitNew()
        {
            // Add goes through InsertItem, which forwards the item to the LINQ collection and
            // makes it current.
            this.Add(this.NewItem);
            this.NewItem = default(T);
        }

        public void RevertCurrent()
        {
            if (_linqCollectionType == GenericTableType)
            {
                ((Table<T>)_linqCollection).GetOriginalEntityState(this.CurrentItem);
            }
        }

        public virtual void DeleteCurrent()
        {
            // While a new item is pending, CurrentItem is that item, which is not in the list, so
            // Remove finds nothing and no delete happens.
            this.Remove(this.CurrentItem);
        }

        public bool ContainsDesc(T item)
        {
            // Uses the description comparer, so an item counts as present when any element has the
            // same description text, even as a different object.
            return this.Contains(item, _comparer);
        }

        public void ApplyFilter(Predicate<object> filter)
        {
            // Setting a null filter removes filtering from FilteredView.
            this.FilteredView.Filter = filter;
        }

        //////////////////////////////
        // INavigable Implementation
        //////////////////////////////

        public int CurrentPosition
        {
            get
            {
                // A pending new item reports position -1, so CurrentOrdinalPosition reads 0.
                if (this.NewItem != null)
                {
                    return -1;
                }
                else
                {
                    return View.CurrentPosition;
                }
            }
        }

        public int CurrentOrdinalPosition
        {
            get
            {
                // Position 0 reads as 1, so MoveCurrentToNext can compare the result directly with
                // RecordCount.
                return this.CurrentPosition + 1;
            }
            set
            {
                // Writing 1 moves to position 0; positions beyond the end are clamped by
                // MoveCurrentToPosition.
                this.MoveCurrentToPosition(value - 1);
            }
        }

        public int AbsolutePosition
        {
            get
            {
                // Unlike CurrentPosition, this ignores any pending new item and returns the view's
                // position.
                return View.CurrentPosition;
            }
        }

        public int RecordCount
        {
            get
            {
                return View.Count;
            }
        }

        public void MoveCurrentToFirst()
        {
            // Navigation does nothing on an empty collection, and does nothing when already at the
            // first item.
            if (HasItems && View.CurrentPosition != 0)
            {
                View.MoveCurrentToFirst();
            }
        }

        public void MoveCurrentToPrevious()
        {
            if (HasItems)
            {
                // Moving back from the first item wraps to the last.
                if (View.CurrentPosition > 0)
                {
                    View.MoveCurrentToPrevious();
                }
                else
                {
                    View.MoveCurrentToLast();
                }
            }
        }

        public void MoveCurrentToNext()
        {
            if (HasItems)
            {
                // With 3 records, ordinal 3 fails this test and wraps to the first item; ordinals
                // 1 and 2 step forward.
                if (this.CurrentOrdinalPosition < this.RecordCount)
                {
                    View.MoveCurrentToNext();
                }
                else
                {
                    View.MoveCurrentToFirst();
                }
            }
        }

        public void MoveCurrentToLast()
        {
            // Skips the move when already at the last item.
            if (HasItems && (this.CurrentOrdinalPosition < RecordCount))
            {
                View.MoveCurrentToLast();
            }
        }

        public void MoveCurrentToPosition(int position)
        {
            if (HasItems)
            {
                // Positions at or past RecordCount land on the last item instead, e.g. position 7
                // of 5 records moves to index 4.
                if (position < this.RecordCount)
                {
                    View.MoveCurrentToPosition(position);
                }
                else
                {
                    View.MoveCurrentToLast();
                }
            }
        }

        public void MoveCurrentTo(object item)
        {
            // An argument that is not a T throws on this cast; an item that is not in the
            // collection leaves the position unchanged.
            T typedItem = (T)item;
            if (this.Contains(typedItem))
            {
                View.MoveCurrentTo(item);
            }
        }
    }

    /// <summary>
    /// Equality by description text, found by reflection on the property named after T plus "Desc",
    /// as the collection's string indexer does.
    /// </summary>
    internal class FlowObservableCollectionItemComparer<T> : IEqualityComparer<T> where T : class, INotifyPropertyChanged, INotifyPropertyChanging
    {
        private PropertyInfo _descColumnPropertyInfo;

        internal FlowObservableCollectionItemComparer()
        {
            Type type = typeof(T);
            _descColumnPropertyInfo = type.GetProperty(type.Name + "Desc");
        }

        public bool Equals(T x, T y)
        {
            // The same reference, including two nulls, is equal without any reflection.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Both descriptions are compared as strings with ordinal equality, so case and spacing
            // differences make items unequal.
            String s1 = _descColumnPropertyInfo.GetValue(x, null).ToString();
            String s2 = _descColumnPropertyInfo.GetValue(y, null).ToString();

            return s1 == s2;
        }

        public int GetHashCode(T item)
        {
            // A null item hashes to 0.
            if (Object.ReferenceEquals(item, null))
            {
                return 0;
            }

            if (_descColumnPropertyInfo.GetValue(item, null).ToString() != null)
            {
                return item.GetHashCode();
            }
            else
            {
                return 0;
            }
        }
    }
}
