/*
 * A text element of a layout. It stores text, font, colours, stroke, alignment, style and drop
 * shadow, and its property notices drive a bound LayoutTextControl. RenderText is the text that is
 * displayed: it goes through TextSubstitution only when the text contains '[', and it is
 * re-announced when Text or "Subject" changes. CreateFrameworkElements builds a control whose
 * DataContext is this object, wraps it in a rotated DockPanel and returns the panel. Colours are
 * stored as Color values and exposed to bindings as frozen brushes; FontFamily is excluded from
 * XML and travels as FontFamilyName, and Copy clones the element through an XML round trip.
 */
using System;
using NLog;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using Flow.Designer.Helpers.SurfaceUi;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using Flow.Designer.View.Controls;
using Flow.Schema.LinqModel.DataContext;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Data;
using Flow.Lib;
using Flow.Lib.Persister;

namespace Flow.Designer.Model
{
    public class LayoutText : AbstractLayoutElement, INotifyPropertyChanged
    {
        protected ushort _strokeThickness;
        protected bool _autoSizeFont;
        protected TextAlignment _textAlignment;
        protected bool _bold, _italic;
        protected bool _dropshadowEnabled;
        protected DropShadowEffect _dropshadow;

        protected string _text = "";
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Setting the same text returns early, so neither Text nor RenderText is
                // announced.
                if(value == _text)
                {
                    return;
                }
                _text = value;
                OnPropertyChanged("Text");
                // RenderText has no backing field, so bindings to it must be told whenever Text
                // changes.
                OnPropertyChanged("RenderText");
            }
        }

        public string RenderText
        {
            get
            {
                // Only text containing '[' goes through TextSubstitution.Render. For example,
                // "Hello" is returned unchanged.
                if (Text.Contains('['))
                {
                    return TextSubstitution.Render(Text);
                }
                else return Text;
            }
        }

        protected FontFamily _fontFamily = new FontFamily("Arial");
        /// <summary>
        /// Excluded from XML; FontFamilyName carries the font through serialisation instead.
        /// </summary>
        [XmlIgnore]
        public FontFamily FontFamily
        {
            get
            {
                return _fontFamily;
            }
            set
            {
                if(value == _fontFamily)
                {
                    return;
                }
                _fontFamily = value;
                OnPropertyChanged("FontFamily");
            }
        }

        public string FontFamilyName
        {
            get
            {
                return FontFamily.Source;
            }
            set
            {
                // Going through the FontFamily setter raises "FontFamily" first, then
                // "FontFamilyName".
                FontFamily = new FontFamily(value);
                OnPropertyChanged("FontFamilyName");
            }
        }

        protected Color _color = Colors.Black;
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                // There is no equality check here, so every set raises both notices, including
                // ColorBrush, whose getter builds a new brush.
                _color = value;
                OnPropertyChanged("Color");
                OnPropertyChanged("ColorBrush");
            }
        }

        protected Color _strokeColor = Colors.White;
        public Color StrokeColor
        {
            get
            {
                return _strokeColor;
            }
            set
            {
                _strokeColor = value;
                OnPropertyChanged("StrokeColor");
                OnPropertyChanged("StrokeColorBrush");
            }
        }

        public ushort StrokeThickness
        {
            get
            {
                return _strokeThickness;
            }
            set
            {
                // A ushort, so the thickness is a whole number from 0 to 65535.
                _strokeThickness = value;
                OnPropertyChanged("StrokeThickness");
            }
        }

        protected double _fontSize = 12;
        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                // A value equal to the current size returns early without raising a notice.
                if(_fontSize == value)
                {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public bool AutoSizeFont
        {
            get
            {
                return _autoSizeFont;
            }
            set
            {
                if(_autoSizeFont == value)
                {
                    return;
                }
                _autoSizeFont = value;
                OnPropertyChanged("AutoSizeFont");
            }
        }

        [XmlIgnore]
        public Brush ColorBrush
        {
            get
            {
                // Each read builds a new frozen brush from Color; no brush is cached.
                return ColorToBrush(Color);
            }
            set
            {
                // Only a SolidColorBrush is accepted. Any other brush makes BrushToColor throw,
                // and so does null, because GetType is called on it.
                Color = BrushToColor(value);
            }
        }

        [XmlIgnore]
        public Brush StrokeColorBrush
        {
            get
            {
                return ColorToBrush(StrokeColor);
            }
            set
            {
                StrokeColor = BrushToColor(value);
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return _textAlignment;
            }
            set
            {
                _textAlignment = value;
                OnPropertyChanged("TextAlignment");
            }
        }

        public bool Bold
        {
            get
            {
                return _bold;
            }
            set
            {
                _bold = value;
                OnPropertyChanged("Bold");
            }
        }

        public bool Italic
        {
            get
            {
                return _italic;
            }
            set
            {
                _italic = value;
                OnPropertyChanged("Italic");
            }
        }

        public bool DropShadowEnabled
        {
            get
            {
                return _dropshadowEnabled;
            }
            set
            {
                _dropshadowEnabled = value;
                OnPropertyChanged("DropShadowEnabled");
            }
        }

        public DropShadowEffect DropShadow
        {
            get
            {
                return _dropshadow;
            }
            set
            {
                _dropshadow = value;
                OnPropertyChanged("DropShadow");
            }
        }

        public LayoutText() : this("")
        { }

        public LayoutText(string t)
        {
            this.Text = t;
            // The default bounds start at 50,50 with a size of 150 by 50.
            this.Location = new Rect(50, 50, 150, 50);

            // The default shadow is black, at 320 degrees, with depth 8, blur 5 and 40% opacity.
            // DropShadowEnabled stays false until it is set.
            DropShadow = new DropShadowEffect();
            DropShadow.Color = System.Windows.Media.Colors.Black;
            DropShadow.Direction = 320;
            DropShadow.ShadowDepth = 8;
            DropShadow.BlurRadius = 5;
            DropShadow.Opacity = .4;

            // The element listens to its own notices so that a "Subject" change makes bindings
            // re-read RenderText.
            PropertyChanged += LayoutText_PropertyChanged;
        }


        void LayoutText_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Subject")
            {
                OnPropertyChanged("RenderText");
            }
        }

        public override string ToString()
        {
            return "Text: " + this.Text;
        }

        public override FrameworkElement[] CreateFrameworkElements(Flow.Designer.Lib.Service.LayoutRenderQuality quality)
        {
            LayoutTextControl control = new LayoutTextControl();
            control.BeginInit();
            control.Style = null;

            // The bindings resolve against the DataContext assigned below, so each path names a
            // property of this object.
            control.SetBinding(LayoutTextControl.TextProperty, new Binding("RenderText"));
            control.SetBinding(LayoutTextControl.FontProperty, new Binding("FontFamily"));
            control.SetBinding(LayoutTextControl.FillProperty, new Binding("ColorBrush"));
            control.SetBinding(LayoutTextControl.FontSizeProperty, new Binding("FontSize"));
            control.SetBinding(LayoutTextControl.StrokeThicknessProperty, new Binding("StrokeThickness"));
            control.SetBinding(LayoutTextControl.StrokeProperty, new Binding("StrokeColorBrush"));
            control.SetBinding(LayoutTextControl.TextAlignmentProperty, new Binding("TextAlignment"));
            control.SetBinding(LayoutTextControl.BoldProperty, new Binding("Bold"));
            control.SetBinding(LayoutTextControl.ItalicProperty, new Binding("Italic"));
            control.SetBinding(LayoutTextControl.AutoSizeFontProperty, new Binding("AutoSizeFont"));

            // The control is placed in a DockPanel that it fills. That panel, reachable through
            // the control's DropShadowDockPanel, is what gets rotated and returned.
            control.DropShadowDockPanel = new DockPanel() { LastChildFill = true };
            control.DropShadowDockPanel.Children.Add(control);

            var rotation = new RotateTransform(RotateAngle);
            control.DropShadowDockPanel.RenderTransform = rotation;
            // The rotation turns about the centre of the panel.
            control.DropShadowDockPanel.RenderTransformOrigin = new Point(.5, .5);

            // The angle is not bound; this handler copies RotateAngle into the transform on each
            // "RotateAngle" notice.
            PropertyChanged += (s,e) => { if (e.PropertyName == "RotateAngle") rotation.Angle = RotateAngle; };

            // Any exception from assigning the DataContext is swallowed, and EndInit still runs.
            try
            {
                control.DataContext = this;
            }
            catch (Exception)
            {
            }
            control.EndInit();

            return new FrameworkElement[] { control.DropShadowDockPanel };
        }

        

        /// <summary>
        /// Freezing makes the brush immutable, so WPF can share it and use it from other threads.
        /// </summary>
        protected Brush ColorToBrush(Color c)
        {
            var b = new SolidColorBrush(c);
            b.Freeze();
            return b;
        }

        protected Color BrushToColor(Brush b)
        {
            if (!(b is SolidColorBrush))
            {
                throw new Exception("Unknown brush: " + b.GetType().Name);
            }
            return ((SolidColorBrush)b).Color;
        }

        public override ILayoutItem Copy()
        {
            // The element is cloned by serialising it to XML and reading it back, so only what the
            // XML serializer writes carries over. FontFamily, for example, returns through
            // FontFamilyName, and the brushes return through Color and StrokeColor.
            var xmlstring = ObjectSerializer.ToXmlString(this);
            return ObjectSerializer.FromXmlString<LayoutText>(xmlstring);
        }
    }
}
