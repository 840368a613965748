/*
 * Keeps the nodes panel in step with the designer model. The panel's DataContext is bound to the
 * current layout and is rebound whenever the model raises a layout change or a rebind request.
 * Delete, duplicate and rotate-all clicks are forwarded to the designer controller. Selection is
 * mirrored both ways between the panel's list and the model's selectable layout, and a shared flag
 * stops each copy from triggering the reverse copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Flow.Designer.View;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using Flow.Lib.Helpers;

namespace Flow.Designer.Controller
{
	public class NodesController
	{

        protected DesignerController DesignerController { get; set; }

		private ObservableDesignerModel _omodel;
		private Flow.Designer.View.Nodes _pnl;
        /// <summary>
        /// Set while one selection list is being copied into the other. Both selection handlers
        /// return early while it is true, so change events raised by the copy itself cannot start a
        /// copy back the other way.
        /// </summary>
        private bool _isUpdatedItems = false;		

        /// <summary>
        /// Wraps the plain model in a new ObservableDesignerModel and passes it to the main
        /// constructor.
        /// </summary>
        public NodesController(Nodes pnl, DesignerModel model, DesignerController dc)
            : this(pnl, new ObservableDesignerModel(model), dc)
        {       
        }
		
		public NodesController(Nodes pnl, ObservableDesignerModel omodel, DesignerController dc)
		{
            DesignerController = dc;
			_omodel = omodel;
            _omodel.Model.LayoutRebindNeeded += _omodel_LayoutRebindNeeded;
			_omodel.LayoutChanged += _omodel_LayoutChanged;
			_omodel.SelectedLayoutItemsChanged += _omodel_SelectedLayoutItemsChanged;
			
			_pnl = pnl;
			// The first binding reads _omodel.Layout, while later rebinds in UpdateDataContext
			// read Model.SelectableLayout.Layout.
			_pnl.DataContext = _omodel.Layout;
			_pnl.uxNodesList.SelectionChanged += uxNodesList_SelectionChanged;

            _pnl.uxDeleteNode.Click += DeleteNode_Click;
            _pnl.uxDuplicateNode.Click += DuplicateNode_Click;
            _pnl.uxRotateAllNodes.Click += uxRotateAllNodes_Click;
        }

        void _omodel_LayoutRebindNeeded(object sender, System.EventArgs e)
        {
            UpdateDataContext();
        }

        private void DeleteNode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DesignerController.DeleteSelectedItems();
        }

        private void DuplicateNode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DesignerController.DuplicateSelectedItems();
        }

        void uxRotateAllNodes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DesignerController.RotateAllNodes();
        }

        /// <summary>
        /// Copies the panel's selection into the model. Copying into the model can raise
        /// SelectedLayoutItemsChanged, which the flag then ignores.
        /// </summary>
        private void uxNodesList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatedItems)
            {
                return;
            }

            _isUpdatedItems = true;

            SetSelectedItems(_pnl.uxNodesList.SelectedItems, _omodel.SelectableLayout.SelectedItems);

            _isUpdatedItems = false;
        }

        /// <summary>
        /// Copies the model's selection into the panel's list. This is the reverse of
        /// uxNodesList_SelectionChanged and is guarded by the same flag.
        /// </summary>
        private void _omodel_SelectedLayoutItemsChanged(object sender, EventArgs<ILayoutItem[]> e)
        {
            if (_isUpdatedItems)
            {
                return;
            }

            _isUpdatedItems = true;

            SetSelectedItems(_omodel.SelectableLayout.SelectedItems, _pnl.uxNodesList.SelectedItems);

            _isUpdatedItems = false;
        }

        /// <summary>
        /// Replaces dstList's contents with srcList's, in source order. An empty source leaves
        /// nothing selected. Each Clear and Add may raise change events on the destination, which
        /// is why both callers hold _isUpdatedItems during the call.
        /// </summary>
        private void SetSelectedItems(IList srcList, IList dstList)
        {
            dstList.Clear();

            foreach (var c in srcList)
            {
                dstList.Add(c);
            }
        }

		private void _omodel_LayoutChanged(object sender, EventArgs<Layout> e)
		{
            UpdateDataContext();
		}

        protected void UpdateDataContext()
        {
            _pnl.DataContext = _omodel.Model.SelectableLayout.Layout;
        }
	}
}
