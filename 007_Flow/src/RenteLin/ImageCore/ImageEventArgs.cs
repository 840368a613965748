using System;
using System.Windows.Media.Imaging;

namespace RenteLin.ImageCore
{
  /// <summary>
  /// Carries a loaded bitmap to ImageLoaded handlers, plus whether the caller asked for it to be
  /// rendered.
  /// </summary>
  public class ImageEventArgs : EventArgs
  {
    private BitmapImage _image;

    /// <summary>
    /// Get/set bool to indicate whether the image should be rendered after loading is complete.
    /// </summary>
    public bool RenderOnCompletion
    {
      get;
      set;
    }

    /// <summary>
    /// Images raised without a flag are not rendered on completion.
    /// </summary>
    public ImageEventArgs(BitmapImage image)
      : this(image, false)
    {
    }

    public ImageEventArgs(BitmapImage image, bool renderOnCompletion)
    {
      _image = image;
      RenderOnCompletion = renderOnCompletion;
    }

    public BitmapImage BitmapImage
    {
      get
      {
        return _image;
      }
      set
      {
        _image = value;
      }
    }

  }
}
