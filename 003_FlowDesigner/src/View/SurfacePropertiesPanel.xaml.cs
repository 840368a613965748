/*
 * Handles the surface panel's buttons for the Layout held by its PropertiesPanelModel data
 * context: picking a background colour through ColorPickerDialog, and swapping width and height to
 * rotate the canvas.
 */
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using Microsoft.Samples.CustomControls;
using System.Windows;
using System.Windows.Controls;

namespace Flow.Designer.View
{
	/// <summary>
	/// Interaction logic for SurfacePropertiesPanel.xaml
	/// </summary>
	public partial class SurfacePropertiesPanel : UserControl
	{
		public SurfacePropertiesPanel()
		{
			InitializeComponent();
		}

		private void uxEditBackgroundColor_Click(object sender, RoutedEventArgs e)
		{
			ColorPickerDialog dlg = new ColorPickerDialog();
			PropertiesPanelModel ppm = DataContext as PropertiesPanelModel;
			dlg.StartingColor = (ppm.LayoutItem as Layout).BackgroundColor;

			bool? result = dlg.ShowDialog();
			// Only a confirmed dialog changes the colour; a cancelled one leaves the layout as it
			// was.
			if (result != null && result.Value == true && ppm != null && ppm.LayoutItem is Layout)
				(ppm.LayoutItem as Layout).BackgroundColor = dlg.SelectedColor;
		}

		private void uxRotateCanvas_Click(object sender, RoutedEventArgs e)
		{
			PropertiesPanelModel model = DataContext as PropertiesPanelModel;
			// Width and height are read swapped, so an 800 by 600 layout becomes 600 by 800 in a
			// single SetLayoutWidthHeight call.
			var width = (model.LayoutItem as Layout).LayoutHeight;
			var height = (model.LayoutItem as Layout).LayoutWidth;
			(model.LayoutItem as Layout).SetLayoutWidthHeight(width, height);
		}
	}
}
