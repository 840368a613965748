/*
 * Keeps an undo/redo stack of layout snapshots for the shared designer model. A snapshot is pushed
 * when the model's layout is replaced or rebound, and when an item of the watched layout changes a
 * property. It is pushed only when the layout's XML form differs from the stack's top. Undo and
 * Redo move the stack, then assign a clone of the new top while snapshots are off.
 */
using System;
using Flow.Designer.Lib.Collections;
using Flow.Designer.Model;
using Flow.Lib.Persister;
using Flow.Lib.Helpers;
using Flow.Designer.Model.Designer;

namespace Flow.Designer.Controller
{
    public class HistoryController
    {
        public ObservableDesignerModel Model{get;set;}
        public UndoRedoStack<Layout> History { get; set; }
        /// <summary>
        /// The layout whose item-change event is subscribed. It is swapped whenever the model's
        /// layout changes.
        /// </summary>
        protected Layout WatchedLayout { get; set; }
        bool _snapshotsEnabled = true;
        public HistoryController(ObservableDesignerModel m)
        {
            History = new UndoRedoStack<Layout>();
            this.Model = m;
            this.Model.LayoutChanged +=
                                        new EventHandler<EventArgs<Layout>>(Model_LayoutChanged);
            TakeSnapshot();
            WatchedLayout = this.Model.Layout;
            WatchedLayout.LayoutItemPropertyChaged += new EventHandler(WatchedLayout_LayoutItemPropertyChaged);
            // The surface swaps in a new layout object when it rebuilds without raising a layout
            // change, so history follows it here.
            this.Model.Model.LayoutRebindNeeded += (s, e) => { Model.Layout = Model.SelectableLayout.Layout; Model_LayoutChanged(s, null); };
        }

        void WatchedLayout_LayoutItemPropertyChaged(object sender, EventArgs e)
        {
            TakeSnapshot();
        }

        void Model_LayoutChanged(object sender, EventArgs<Layout> e)
        {
            if (WatchedLayout != this.Model.Layout)
            {
                // Unsubscribing from the old layout stops edits to a replaced layout from adding
                // snapshots.
                WatchedLayout.LayoutItemPropertyChaged -= new EventHandler(WatchedLayout_LayoutItemPropertyChaged);
                WatchedLayout = this.Model.Layout;
                WatchedLayout.LayoutItemPropertyChaged += new EventHandler(WatchedLayout_LayoutItemPropertyChaged);
            }
            TakeSnapshot();
        }

        void TakeSnapshot()
        {
            if (!_snapshotsEnabled)
                return;
            // Comparing serialized XML means an event that leaves the layout's saved form
            // unchanged adds no entry.
            if (IsModelChangedFromTop)
                History.Push((Layout)Model.Layout.Clone());
        }

        protected bool IsModelChangedFromTop
        {
            get
            {
                if (History.Top == null)
                    return true;
                return !ObjectSerializer.ToXmlString(History.Top).Equals(ObjectSerializer.ToXmlString(Model.Layout));
            }
        }
        public void Undo()
        {
            if (History.Undo())
                LoadTop();
        }
        /// <summary>
        /// Snapshots are off while the restored layout is assigned, so LayoutChanged doesn't push
        /// it back onto the stack. A copy is assigned, so later edits don't change the snapshot.
        /// </summary>
        public void LoadTop()
        {
            _snapshotsEnabled = false;
            Model.Layout = (Layout)History.Top.Clone();
            _snapshotsEnabled = true;
        }
        public void Redo()
        {
            if (History.Redo())
                LoadTop();
        }
    }
}
