// Stand-in for the WPF SDK sample colour picker: Microsoft.Samples.CustomControls.ColorPickerDialog.
// A small dialog with one slider per channel (A, R, G, B), a preview and OK/Cancel. StartingColor
// sets the sliders; SelectedColor is the colour they show; ShowDialog returns true on OK.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Samples.CustomControls
{
	public class ColorPickerDialog : Window
	{
		private readonly Slider[] _channels = new Slider[4];
		private readonly Rectangle _preview = new Rectangle { Height = 40, Margin = new Thickness(0, 4, 0, 4), Stroke = Brushes.Gray };

		public ColorPickerDialog()
		{
			Title = "Select a Color";
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			ShowInTaskbar = false;

			StackPanel panel = new StackPanel { Margin = new Thickness(8), Width = 260 };
			string[] names = { "A", "R", "G", "B" };
			for (int i = 0; i < 4; i++)
			{
				DockPanel row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
				TextBlock label = new TextBlock { Text = names[i], Width = 16, VerticalAlignment = VerticalAlignment.Center };
				Slider slider = new Slider { Minimum = 0, Maximum = 255, Value = i == 0 ? 255 : 0, IsSnapToTickEnabled = true, TickFrequency = 1 };
				TextBlock value = new TextBlock { Width = 30, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
				value.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Value") { Source = slider });
				slider.ValueChanged += (s, e) => UpdatePreview();
				DockPanel.SetDock(label, Dock.Left);
				DockPanel.SetDock(value, Dock.Right);
				row.Children.Add(label);
				row.Children.Add(value);
				row.Children.Add(slider);
				panel.Children.Add(row);
				_channels[i] = slider;
			}
			panel.Children.Add(_preview);

			StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			Button ok = new Button { Content = "OK", Width = 70, Margin = new Thickness(0, 0, 4, 0), IsDefault = true };
			ok.Click += (s, e) => DialogResult = true;
			Button cancel = new Button { Content = "Cancel", Width = 70, IsCancel = true };
			buttons.Children.Add(ok);
			buttons.Children.Add(cancel);
			panel.Children.Add(buttons);

			Content = panel;
			UpdatePreview();
		}

		public Color StartingColor
		{
			set
			{
				_channels[0].Value = value.A;
				_channels[1].Value = value.R;
				_channels[2].Value = value.G;
				_channels[3].Value = value.B;
			}
		}

		public Color SelectedColor
		{
			get
			{
				return Color.FromArgb((byte)_channels[0].Value, (byte)_channels[1].Value, (byte)_channels[2].Value, (byte)_channels[3].Value);
			}
		}

		private void UpdatePreview()
		{
			if (_channels[3] != null)
			{
				_preview.Fill = new SolidColorBrush(SelectedColor);
			}
		}
	}
}
