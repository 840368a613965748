/*
 * Shows a properties editor for the selected layout item. When exactly one item is selected, that
 * item's panel is shown; otherwise the layout surface's panel is shown. Panels are cached per
 * runtime type in PropertyContentPanels and built on first need. Each shown panel gets a fresh
 * PropertiesPanelModel carrying the item and the model's graphics units. DesignerController must
 * be set before Initialize runs or an image panel is built, because both read the project from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using Flow.Designer.View;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Designer.Controller
{
	public class PropertiesController
	{
        public DesignerController DesignerController { get; set; }

		private ObservableDesignerModel _omodel;
		private Flow.Designer.View.PropertiesPanel _pnl;
		/// <summary>
		/// Holds the item whose panel is on screen, so selecting the same item again does nothing.
		/// A null argument is replaced by the layout before the comparison, so the first Loaded
		/// call always builds the surface panel.
		/// </summary>
		private ILayoutItem _currentItem;
				
		public PropertiesController(Flow.Designer.View.PropertiesPanel pnl, DesignerModel model)
		{
			_omodel = new ObservableDesignerModel(model);
			_omodel.SelectedLayoutItemsChanged += _omodel_SelectedLayoutItemsChanged;
			_pnl = pnl;
			_pnl.Loaded += _pnl_Loaded;

            // Only LayoutText is pre-seeded, with a panel that has no fields. Initialize later
            // replaces it and adds a QR panel, both carrying the project's subject field display
            // names.
            PropertyContentPanels = new Dictionary<Type, System.Windows.UIElement>();
            PropertyContentPanels.Add(typeof(LayoutText), new TextPropertiesPanel());
		}


        public Dictionary<Type, System.Windows.UIElement> PropertyContentPanels { get; set; }

        public void Initialize()
        {
            PropertyContentPanels[typeof(LayoutText)] = new TextPropertiesPanel(GetFields());
            PropertyContentPanels[typeof(LayoutQR)] = new QRPropertiesPanel(GetFields());
        }

        private string[] GetFields()
        {
            return FlowProjectDataContext.GetProjectSubjectFieldList(DesignerController.FlowProject).Select(s => s.SubjectFieldDisplayName).ToArray();
         
        }
	
		void _pnl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
         	ShowContentProperties(null);
		}

		void _omodel_SelectedLayoutItemsChanged(object sender, EventArgs<ILayoutItem[]> e)
		{
			// Zero selected items, or two or more, both fall back to the surface panel.
			if(e.Data.Length != 1)		
			{
				ShowContentProperties(null);
				return;
			}
				
			ShowContentProperties(e.Data[0]);
		}
		
		private void ShowContentProperties(ILayoutItem li)
		{
			if(li == null)
			{
				li = _omodel.Model.SelectableLayout.Layout;
			}
			
			if(li == _currentItem)
			{
				return;
			}

			// The lookup uses the item's exact runtime type, so each concrete type gets its own
			// cache entry.
			var content = GetContentPanel(li.GetType());

            if(content is System.Windows.FrameworkElement)
            {
                var c = (System.Windows.FrameworkElement) content;
                c.DataContext = new PropertiesPanelModel(this)
                {
                    LayoutItem = li,
                    GraphicsUnits = _omodel.Model.GraphicsUnits
                };              
            }
			

			// Clearing before adding leaves only this panel among the content panel's children.
			_pnl.uxContentPanel.Children.Clear();
			_pnl.uxContentPanel.Children.Add(content);
			_currentItem = li;
		}

		/// <summary>
		/// On a cache miss, the new panel is also added to uxContentPanel at once.
		/// ShowContentProperties then clears the children and adds the panel again, so it ends up
		/// there only once.
		/// </summary>
		private System.Windows.UIElement GetContentPanel(Type t)
		{
            if (!PropertyContentPanels.ContainsKey(t))
            {
                PropertyContentPanels[t] = CreateContentPanel(t);
                _pnl.uxContentPanel.Children.Add(PropertyContentPanels[t]);
            }

            return PropertyContentPanels[t];
		}

		private System.Windows.UIElement CreateContentPanel(Type t)
		{
			// A Layout, which is what a null selection falls back to, gets the surface panel.
			if(t == null || t == typeof(Layout))
			{
				return new SurfacePropertiesPanel();
			}
			
			if(t == typeof(LayoutImage))
			{
				return new ImagePropertiesPanel(
					Flow.Designer.Model.Project.ImageTypes.Build(DesignerController.FlowMasterDataContext, DesignerController.FlowProject),
                    DesignerController.FlowMasterDataContext.PreferenceManager.Layout.GraphicsDirectory);
			}

			if(t == typeof(LayoutQR))
			{
				return new QRPropertiesPanel();
			}
		
			if(t == typeof(LayoutText))
			{
				return new TextPropertiesPanel();
			}

			if(t ==  typeof(LayoutGroup))
			{
				return new Flow.Designer.View.Properties.GroupPropertiesPanel();
			}

			// Any type not matched above throws, and so does a subclass of a matched type, since
			// each comparison is an exact type match.
			throw new Exception("Can't create properties panel for type: " + t.Name);
		}
    }
}
