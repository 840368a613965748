using System.Drawing;

namespace Flow.GreenScreen.Properties
{
    /// <summary>
    /// Images embedded in the assembly (res\*.png).
    /// </summary>
    internal static class Resources
    {
        static Bitmap _colorPickerToolIcon;

        internal static Bitmap colorPickerToolIcon
        {
            get
            {
                if (_colorPickerToolIcon == null)
                {
                    // Copied, because a bitmap read from a stream needs the stream as long as it lives.
                    using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Flow.GreenScreen.res.colorPickerToolIcon.png"))
                    using (var icon = new Bitmap(stream))
                    {
                        _colorPickerToolIcon = new Bitmap(icon);
                    }
                }
                return _colorPickerToolIcon;
            }
        }
    }
}
