/*
 * Keeps the panel's PixelGraphicsUnitConverter resource in step with the graphics units of
 * whichever PropertiesPanelModel becomes its data context, so bound pixel values convert with the
 * current units.
 */
using Flow.Designer.Model.Designer;
using Flow.Designer.Lib.Converters;
using System.Windows;
using System.Windows.Controls;

namespace Flow.Designer.View.Properties
{
	/// <summary>
	/// Interaction logic for NodePropertiesPanel.xaml
	/// </summary>
	public partial class NodePropertiesPanel : UserControl
	{
		public NodePropertiesPanel()
		{
            this.DataContextChanged += NodePropertiesPanel_DataContextChanged;
            InitializeComponent();
		}

        private void NodePropertiesPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Does nothing if the resource is missing or of another type, or if the new context is
            // not a PropertiesPanelModel, so the converter keeps its previous units.
            if (this.Resources["PixelGraphicsUnitConverter"] == null || !(this.Resources["PixelGraphicsUnitConverter"] is PixelGraphicsUnitConverter))
                return;
            if(!(e.NewValue is PropertiesPanelModel))
                return;

            PixelGraphicsUnitConverter pixelGraphicsUnitConverter = (PixelGraphicsUnitConverter)this.Resources["PixelGraphicsUnitConverter"];
            PropertiesPanelModel propertiesPanelModel = (PropertiesPanelModel)e.NewValue;
            pixelGraphicsUnitConverter.GraphicsUnits = propertiesPanelModel.GraphicsUnits;
        }
	}
}
