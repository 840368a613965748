using Flow.Lib.ImageUtils;
using Flow.Designer.Model;
using System.Windows.Media.Imaging;

namespace Flow.Designer.Lib.Service
{
    public interface ILoadImageService
    {
        BitmapImage LoadImage(string path, int displayHeightInch);
    }

    public class LoadImageService : ILoadImageService
    {
        /// <summary>
        /// The parameter is named displayHeight here and displayHeightInch on the interface. The
        /// value is passed on to ImageLoader unchanged.
        /// </summary>
        public BitmapImage LoadImage(string path, int displayHeight)
        {
            return ImageLoader.LoadImage(path, displayHeight);
        }
    }
}
