/*
 * Models a QR-code element of a layout: it holds the text to encode and two colors, encodes that
 * text into a JPEG in the LayoutTemp folder whenever RenderImageFilename is read, and builds the
 * nested WPF panels that show it. Text passes through TextSubstitution.Render whenever it contains
 * '['. The panels bind to this object as DataContext, so the setters' PropertyChanged
 * notifications drive the displayed control.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using Flow.Designer.Lib.Service;
using Flow.Designer.View.Controls;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using NLog;
using System.IO;
using System.Linq;
using ThoughtWorks.QRCode.Codec;
using System.Windows;
using ColorConverter = System.Windows.Media.ColorConverter;
using Size = System.Windows.Size;

namespace Flow.Designer.Model
{
	public class LayoutQR : AbstractLayoutElement
	{
		protected string _text = "";
		protected Color _strokeColor = Colors.White;
		protected Color _color = Colors.Black;
		
		private static Logger logger = LogManager.GetCurrentClassLogger();
		
        public LayoutQR()
		{
		}

		/// <summary>
		/// Assigning the same string returns early and raises nothing; a real change also notifies
		/// RenderText because that value is computed from Text.
		/// </summary>
		public string Text {
			get { return _text; }
			set
			{
				if (value == _text)
				{
					return;
				}
				_text = value;
				OnPropertyChanged("Text");
				OnPropertyChanged("RenderText");
			}
		}

		/// <summary>
		/// Text without '[' comes back unchanged; nothing is cached, so each read renders again.
		/// </summary>
		public string RenderText {
			get {
				if (!Text.Contains('['))
				{
					return Text;
				}
				return TextSubstitution.Render(Text);
			}
		}

		public override string ToString()
		{
			return "QRCode";
		}
		
		private void LayoutImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (e.PropertyName == "Subject") {
				OnPropertyChanged("RenderImageFilename");
				OnPropertyChanged("Crop");
			}
		}

		/// <summary>
		/// Unlike Text there is no equality check, so every assignment raises both notifications.
		/// </summary>
		public Color StrokeColor {
			get { return _strokeColor; }
			set
			{
				_strokeColor = value;
				OnPropertyChanged("StrokeColor");
				OnPropertyChanged("StrokeColorBrush");
			}
		}
		
		public Color Color {
			get { return _color; }
			set
			{
				_color = value;
				OnPropertyChanged("Color");
				OnPropertyChanged("ColorBrush");
			}
		}
		
		/// <summary>
		/// Excluded from XML, so only StrokeColor is persisted; each read returns a new frozen
		/// brush, and a write throws unless given a SolidColorBrush.
		/// </summary>
		[XmlIgnore]
		public Brush StrokeColorBrush {
			get { return ColorToBrush(StrokeColor); }
			set { StrokeColor = BrushToColor(value); }
		}
		
		/// <summary>
		/// Picks the version from the text length after substitution: for 20 characters, len+5 is
		/// 25, which fails the first test (below 17) and passes the second (below 32), giving
		/// version 2; when len+5 reaches 1273 or more, version 35 is used.
		/// </summary>
		private void generateQRCode(string data, string tempFile)
		{
			if (data.Contains('['))
			{
				data = TextSubstitution.Render(data);
			}
			
			int size = 24;
			int version = 12;//capactity
			
			// Fixed at "L", so the switch below always selects level L.
			string correctionLevel = "L";
			QRCodeEncoder qcEnc=new QRCodeEncoder();
			qcEnc.QRCodeEncodeMode=QRCodeEncoder.ENCODE_MODE.BYTE;
			var len = data.Length;
			if((len+5)<17)
			{	
				version=1;}
			else if((len+5)<32)
			{	
				version=2;}
			else if((len+5)<53)
			{	
				version=3;}
			else if((len+5)<78)
			{	
				version=4;}
			else if((len+5)<106)
			{	
				version=5;}
			else if((len+5)<134)
			{	
				version=6;}
			else if((len+5)<154)
			{	
				version=7;}
			else if((len+5)<192)
			{	
				version=8;}
			else if((len+5)<230)
			{	
				version=9;}
			else if((len+5)<271)
			{	
				version=10;}
			else if((len+5)<321)
			{	
				version=11;}
			else if((len+5)<367)
			{	
				version=12;}
			else if((len+5)<425)
			{	
				version=13;}
			else if((len+5)<458)
			{	
				version=14;}
			else if((len+5)<520)
			{	
				version=15;}
			else if((len+5)<586)
			{	
				version=16;}
			else if((len+5)<644)
			{	
				version=17;}
			else if((len+5)<718)
			{	
				version=18;}
			else if((len+5)<792)
			{	
				version=19;}
			else if((len+5)<858)
			{	
				version=20;}
			else if((len+5)<929)
			{	
				version=21;}
			else if((len+5)<1003)
			{	
				version=22;}
			else if((len+5)<1091)
			{	
				version=23;}
			else if((len+5)<1171)
			{	
				version=24;}
			else if((len+5)<1273)
			{	
				version=25;}
			else{version=35;}
			
			// If setting the scale throws, a message box is shown and no file is written; a failed
			// version assignment only shows a message and encoding continues.
			try
			{
				int scale=size;
				qcEnc.QRCodeScale=scale;
			}
			catch(Exception)
			{
				System.Windows.MessageBox.Show("Invalid size!");
				return;
			}
			try
			{
				int ver=version;
				qcEnc.QRCodeVersion=ver;
			}
			catch(Exception)
			{
				System.Windows.MessageBox.Show("Invalid version !");
			}

			switch(correctionLevel)
			{
				case "L":qcEnc.QRCodeErrorCorrect=QRCodeEncoder.ERROR_CORRECTION.L;
					break;
				case "M":qcEnc.QRCodeErrorCorrect=QRCodeEncoder.ERROR_CORRECTION.M;
					break;
				case "Q":qcEnc.QRCodeErrorCorrect=QRCodeEncoder.ERROR_CORRECTION.Q;
					break;
				case "H":qcEnc.QRCodeErrorCorrect=QRCodeEncoder.ERROR_CORRECTION.H;
					break;
			}
			
			using (MemoryStream stream = new MemoryStream()) {
				using (FileStream destinationStream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite)) {
					var k=qcEnc.Encode(data);
					k.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
					var buffer = stream.ToArray();
					destinationStream.Write(buffer, 0, buffer.Length);
				}
			}
		}

		/// <summary>
		/// Each read creates the folder if missing and encodes a new JPEG named by
		/// TicketGenerator.GenerateTicketString, so every read writes a file and returns its path.
		/// </summary>
		public string RenderImageFilename { get { 
			string renderDir = Path.Combine(FlowContext.FlowTempDirPath, "LayoutTemp");
			if (!Directory.Exists(renderDir)) {
				Directory.CreateDirectory(renderDir);
			}

			string renderFile = Path.Combine(renderDir, TicketGenerator.GenerateTicketString() + ".jpg");

			generateQRCode(Text, renderFile);
			
			return renderFile;
		} }

		/// <summary>
		/// Builds the chain BlurDockPanel, DropShadowDockPanel, SepiaDockPanel, BwDockPanel, then
		/// ImageBorder, whose Child is the control itself, and returns only the outermost panel.
		/// </summary>
		public override FrameworkElement[] CreateFrameworkElements(LayoutRenderQuality quality)
		{
			logger.Info("Creating layout image control");

			LayoutQRControl control = new LayoutQRControl() {
			  Quality = quality
			};
			control.SetBinding(UIElement.OpacityProperty, new System.Windows.Data.Binding("Opacity"));
			control.ImageBorder = new Border();
			control.ImageBorder.Child = control;
			control.ImageBorder.BorderBrush = Brushes.Black;
			control.ImageBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			control.ImageBorder.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			// This fixed thickness of 3 is replaced by the StrokeThickness binding set on the next
			// line.
			control.ImageBorder.BorderThickness = new System.Windows.Thickness(3.0);
			control.ImageBorder.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("StrokeThickness"));
			control.ImageBorder.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("StrokeColorBrush"));

			//Setup panels
			control.BwDockPanel = new DockPanel();
			control.BwDockPanel.LastChildFill = true;
			control.BwDockPanel.Children.Add(control.ImageBorder);
			
			control.SepiaDockPanel = new DockPanel();
			control.SepiaDockPanel.LastChildFill = true;
			control.SepiaDockPanel.Children.Add(control.BwDockPanel);

			
      control.DropShadowDockPanel = new DockPanel();
			control.DropShadowDockPanel.LastChildFill = true;
			control.DropShadowDockPanel.Children.Add(control.SepiaDockPanel);


			control.BlurDockPanel = new DockPanel();
			control.BlurDockPanel.LastChildFill = true;
			control.BlurDockPanel.Children.Add(control.DropShadowDockPanel);

		
			// This object becomes DataContext of the border and the control only where none is set
			// yet; if that throws, the same steps run once more and a second failure is only
			// logged.
			try
			{
				logger.Info("QR setting DataContext for ImageBorder and LayoutImage");
				if (control != null && control.ImageBorder != null && control.ImageBorder.DataContext == null)
				{
					control.ImageBorder.DataContext = this;
				}
				logger.Info("Image Border DataContext was set");
				if (control != null && control.DataContext == null)
				{
					control.DataContext = this;
				}
				logger.Info("LayoutImage DataContext was set");
			}
			catch (Exception)
			{
				try
				{
					logger.Info("QR RETRY - setting DataContext for ImageBorder and LayoutImage");
					if (control != null && control.ImageBorder != null && control.ImageBorder.DataContext == null)
					{
						control.ImageBorder.DataContext = this;
					}
					logger.Info("Image Border DataContext was set");
					if (control != null && control.DataContext == null)
					{
						control.DataContext = this;
					}
					logger.Info("LayoutImage DataContext was set");
				}
				catch (Exception ex)
				{
					logger.Error("QR There was an Error setting LayoutImage DataContext in LayoutImage " + ex.Message);
				}
			}

			logger.Info("about to set Rotation for layoutImage");
			// Rotates the outermost panel about its center; each call of this method adds another
			// handler that keeps its own transform in step with RotateAngle.
			System.Windows.Media.RotateTransform rotation = new System.Windows.Media.RotateTransform(RotateAngle);
			control.BlurDockPanel.RenderTransform = rotation;
			control.BlurDockPanel.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

			logger.Info("Adding PropertyChanged Event Handler for RotateAngle");
			this.PropertyChanged += (s, e) => {
				if (e.PropertyName == "RotateAngle") {
          rotation.Angle = RotateAngle;
        }
			};

			return new FrameworkElement[]{control.BlurDockPanel};
		}

		/// <summary>
		/// The XML round trip gives the copy only serialized state; Parent and Subject are then
		/// assigned from this instance.
		/// </summary>
		public override ILayoutItem Copy()
		{
			var l = ObjectSerializer.FromXmlString<LayoutQR>(ObjectSerializer.ToXmlString(this));
			l.Parent = this.Parent;
			l.Subject = this.Subject;
			return l;
		}

		protected Brush ColorToBrush(Color c) {
			var brush = new SolidColorBrush(c);
			brush.Freeze();
			return brush;
		}

		protected Color BrushToColor(Brush b) {
			var sCb = b as SolidColorBrush;
			if (sCb == null) {
				throw new Exception("Unknown brush: " + b.GetType().Name);
			}
			return sCb.Color;
		}
	}
}
