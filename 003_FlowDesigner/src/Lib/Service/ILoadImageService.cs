/*
 * Declares render quality levels for layouts and a service that loads a bitmap from a path for a
 * display height.
 */
using System.Windows.Media.Imaging;

namespace Flow.Designer.Lib.Service
{
    public enum LayoutRenderQuality
    {
        High,
        Medium,
        Normal,
        Fast,
        drawingVisual
    }

    public interface ILoadImageService
    {
        BitmapImage LoadImage(string path, int displayHeight);    
    }
}
