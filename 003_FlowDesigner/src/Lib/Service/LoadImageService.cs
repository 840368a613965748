using Flow.Lib.ImageUtils;
using Flow.Designer.Model;
using System.Windows.Media.Imaging;

namespace Flow.Designer.Lib.Service
{
    public class LoadImageService : ILoadImageService
    {
        /// <summary>
        /// The value is passed on to ImageLoader unchanged.
        /// </summary>
        public BitmapImage LoadImage(string path, int displayHeight)
        {
            return ImageLoader.LoadImage(path, displayHeight);
        }
    }
}
