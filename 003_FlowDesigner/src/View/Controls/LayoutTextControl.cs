/*
 * Turns a string into geometry and draws it clipped to the control's own box, with font, style,
 * alignment and sizing read from dependency properties. When the data context is a LayoutText
 * model, the control listens to that model's change events and keeps the host panel's effect in
 * step with the model's shadow settings. A change of context unhooks the previous model first.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using m = Flow.Designer.Model;

namespace Flow.Designer.View.Controls
{
    /// <summary>
    /// Draws the text of a text layout element as outlined glyphs: filled with Fill and edged with
    /// Stroke, wrapped inside the element's box, or scaled to fill the box with AutoSizeFont. The
    /// drop shadow of the element goes on DropShadowDockPanel, the panel that holds the control.
    /// </summary>
    public class LayoutTextControl : FrameworkElement
    {
        /// <summary>
        /// Every property below is registered with AffectsRender, so setting any of them
        /// invalidates the visual and OnRender runs again. The first metadata argument is the
        /// default value.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(
            "Font", typeof(FontFamily), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(new FontFamily("Arial"), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Brush), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
            "FontSize", typeof(double), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(12d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Zero by default, and OnRender builds no pen for zero or less, so the Stroke brush then
        /// goes unused.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment", typeof(TextAlignment), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BoldProperty = DependencyProperty.Register(
            "Bold", typeof(bool), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ItalicProperty = DependencyProperty.Register(
            "Italic", typeof(bool), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AutoSizeFontProperty = DependencyProperty.Register(
            "AutoSizeFont", typeof(bool), typeof(LayoutTextControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// While this is null, shadow updates do nothing. It has to be set before the data context
        /// arrives, because the effect is only applied on a context change or on a later shadow
        /// property change.
        /// </summary>
        public DockPanel DropShadowDockPanel { get; set; }

        public LayoutTextControl()
        {
            DataContextChanged += LayoutTextControl_DataContextChanged;
        }

        private void LayoutTextControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the previous model stops it from pushing shadow changes to this control
            // after the context has moved on.
            var oldText = e.OldValue as m.LayoutText;
            if (oldText != null) oldText.PropertyChanged -= LayoutText_PropertyChanged;

            var layoutText = e.NewValue as m.LayoutText;
            // A null context, or one that is not a LayoutText, attaches no handler and leaves the
            // panel's current effect as it is.
            if (layoutText == null) return;
            layoutText.PropertyChanged += LayoutText_PropertyChanged;
            UpdateDropShadow(layoutText);
        }

        private void LayoutText_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DropShadowEnabled" || e.PropertyName == "DropShadow")
                UpdateDropShadow((m.LayoutText)sender);
        }

        private void UpdateDropShadow(m.LayoutText layoutText)
        {
            if (DropShadowDockPanel == null) return;
            // The effect goes on the panel itself, so the shadow covers the panel's whole content;
            // null removes it.
            DropShadowDockPanel.Effect = layoutText.DropShadowEnabled ? layoutText.DropShadow : null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var text = (string)GetValue(TextProperty);
            var width = ActualWidth;
            var height = ActualHeight;
            // Nothing is drawn for empty text or a box with no area, which also keeps the scale
            // divisions below away from a zero size.
            if (string.IsNullOrEmpty(text) || width <= 0 || height <= 0) return;

            var typeface = new Typeface(
                (FontFamily)GetValue(FontProperty),
                (bool)GetValue(ItalicProperty) ? FontStyles.Italic : FontStyles.Normal,
                (bool)GetValue(BoldProperty) ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
            // Held to at least 1, since FormattedText rejects sizes of zero or less.
            var fontSize = Math.Max(1d, (double)GetValue(FontSizeProperty));
            var autoSize = (bool)GetValue(AutoSizeFontProperty);

            var formatted = Format(text, typeface, fontSize);
            if (autoSize)
            {
                // One unwrapped pass gives the text's natural size; the font is then scaled so
                // the widest line and the line stack fit the box.
                var scale = Math.Min(width / Math.Max(1d, formatted.WidthIncludingTrailingWhitespace), height / Math.Max(1d, formatted.Height));
                formatted = Format(text, typeface, Math.Max(1d, fontSize * scale));
            }
            // Wrapping is set only after sizing, so auto-sized text is measured unwrapped and
            // wraps at the box width only if it still overflows.
            formatted.MaxTextWidth = width;
            formatted.TextAlignment = (TextAlignment)GetValue(TextAlignmentProperty);

            // Building geometry lets one DrawGeometry call both fill the glyphs and stroke their
            // edges. Text taller than the box is cut off by the clip.
            var geometry = formatted.BuildGeometry(new Point(0, 0));
            var thickness = (double)GetValue(StrokeThicknessProperty);
            var pen = thickness > 0 ? new Pen((Brush)GetValue(StrokeProperty), thickness) : null;
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));
            drawingContext.DrawGeometry((Brush)GetValue(FillProperty), pen, geometry);
            drawingContext.Pop();
        }

        private FormattedText Format(string text, Typeface typeface, double fontSize)
        {
            // The brush passed here is never drawn, since only the geometry built from this text
            // is painted, with Fill.
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black);
        }
    }
}
