/*
 * Carries an image's pixel size, device-independent size, resolution and WPF pixel format as plain
 * settable values.
 */
using System.Windows.Media;

namespace RenteLin.ImageCore
{
  public class ImageInfo
  {

    public ImageInfo()
    {

    }

    /// <summary>
    /// Without a format argument the image is taken as Pbgra32; PlImage calls this with the pixel
    /// size passed for both size pairs.
    /// </summary>
    public ImageInfo(int pWidth, int pHeight, double diWidth, double diHeight, double dpi) :
      this(pWidth, pHeight, diWidth, diHeight, dpi, PixelFormats.Pbgra32)
    {

    }

    public ImageInfo(int pWidth, int pHeight, double diWidth, double diHeight, double dpi, PixelFormat format)
    {
      PixelWidth =  pWidth;
      PixelHeight = pHeight;
      Width =  diWidth;
      Height = diHeight;
      Dpi = dpi;
      Format = format;
    }

    public PixelFormat Format
    {
      get;
      set;
    }

    public double Dpi
    {
      get;
      set;
    }

    public int PixelWidth
    {
      get;
      set;
    }
        
    public int PixelHeight
    {
      get;
      set;
    }
        
    public double Width
    {
      get;
      set;
    }
        
    public double Height
    {
      get;
      set;
    }

  }
}
