/*
 * Wraps a DesignerModel and turns changes along the chain model, SelectableLayout, Layout into two
 * typed events: one for selection changes and one for layout changes. Each setter unhooks the old
 * object, hooks the new one and writes the value back up or down, so the model, its selectable
 * layout and the cached layout refer to the same objects. A "SelectedItems" change raises
 * SelectedLayoutItemsChanged with an array snapshot. Any property change on the Layout, or a
 * "Layout" change of the selectable layout, raises LayoutChanged.
 */
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using NLog;
using System.ComponentModel;
using Flow.Lib.Helpers;
using System;
using System.Linq;

namespace Flow.Designer.Model.Designer
{
    public class ObservableDesignerModel
    {
        protected DesignerModel _model;
        protected SelectableLayout _selectableLayout;
        protected Layout _layout;

        public event EventHandler<EventArgs<ILayoutItem[]>> SelectedLayoutItemsChanged;
        public event EventHandler<EventArgs<Layout>> LayoutChanged;

        public ObservableDesignerModel(DesignerModel model)
        {
            Model = model;
        }

        protected void OnSelectedLayoutItemsChanged(ILayoutItem[] selectedItems)
        {
            if (SelectedLayoutItemsChanged != null) SelectedLayoutItemsChanged(this, new EventArgs<ILayoutItem[]>(selectedItems));
        }

        protected void OnLayoutChanged(Layout layout)
        {
            // Layout is set first. Its setter returns early for the same object, so a notice from
            // the current layout neither rehooks it nor clears the selection.
            Layout = layout;
            if (LayoutChanged != null) LayoutChanged(this, new EventArgs<Layout>(layout));
        }


        #region data properties

        public DesignerModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (_model != null)
                {
                    _model.PropertyChanged -= _model_PropertyChanged;
                }
                _model = value;
                // _model must be assigned before this, because the SelectableLayout setter
                // compares against Model.SelectableLayout.
                SelectableLayout = _model.SelectableLayout;

                _model.PropertyChanged += _model_PropertyChanged;
            }
        }

        void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectableLayout")
            {
                this.SelectableLayout = _model.SelectableLayout;
            }
        }

        public SelectableLayout SelectableLayout
        {
            get
            {
                return _selectableLayout;
            }
            set
            {
                if(_selectableLayout != null)
                {
                    _selectableLayout.PropertyChanged -= _selectableLayout_PropertyChanged;
                }
                    
                _selectableLayout = value;
                Layout = _selectableLayout.Layout;

                _selectableLayout.PropertyChanged += _selectableLayout_PropertyChanged;

                // Writes back only when the objects differ. The model then raises
                // "SelectableLayout", which re-enters this setter with the same object, and that
                // second pass stops here.
                if(_selectableLayout != Model.SelectableLayout)
                {
                    Model.SelectableLayout = _selectableLayout;
                }
            }
        }

        void _selectableLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItems")
                OnSelectedLayoutItemsChanged(_selectableLayout.SelectedItems.ToArray());
            else if (e.PropertyName == "Layout")
                OnLayoutChanged(SelectableLayout.Layout);
        }

        public Layout Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                // Returning on the same reference ends the loop where OnLayoutChanged sets Layout
                // to the layout that just raised a notice.
                if (_layout == value) return;
                if (_layout != null) {
                    _layout.PropertyChanged -= _layout_PropertyChanged;
                }
                _layout = value;
                _layout.PropertyChanged += _layout_PropertyChanged;

                // The selection is cleared only when a different layout is installed, so no item
                // of the previous layout stays selected.
                if(this.SelectableLayout.Layout != _layout)
                {
                    this.SelectableLayout.Layout = _layout;
                    this.SelectableLayout.SelectedItem = null;
                }
            }
        }

        void _layout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property name on the layout triggers this, and the cached layout is passed
            // along.
            OnLayoutChanged(_layout);
        }

        #endregion
    }
}
