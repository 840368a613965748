/*
 * Wraps one image file path for binding. File name and size are read on demand, and dimensions are
 * read once and cached. Reading ImageThumbnail before it exists starts a background load and
 * returns null. When the load completes, the setter stores the bitmap and raises PropertyChanged
 * so that bindings read it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using RenteLin.Logging;

namespace RenteLin.ImageCore
{

  public class PlImage : INotifyPropertyChanged
  {
    protected ImageInfo _imageInfo;
    protected BitmapImage _imageThumbnail;
    protected string _path = "";

    public PlImage(string path)
    {
      ImagePath = path;
      // The thumbnail height is read when a load starts, so changing ThumbSize affects only loads
      // begun afterwards.
      ThumbSize = 100;
    }

    public int ThumbSize { get; set; }

    public string ImagePath
    {
      get
      {
        return _path;
      }
      set
      {
        _path = value;
        // A new path drops the old thumbnail, so the next read loads one for the new file.
        _imageThumbnail = null;
      }
    }
    public string ImageFileName
    {
      get
      {
        PlLog.Logger.Info("Getting image filename: " + new FileInfo(ImagePath).Name);

        return new FileInfo(ImagePath).Name;
      }
      set { }
    }
    public override string ToString()
    {
      return "PlImage Path: " + ImagePath;
    }

    public ImageInfo ImageInfo
    {

      get
      {
        if (_imageInfo == null)
        {
          using (Bitmap bitMap = new Bitmap(ImagePath))
          {
            // System.Drawing reports pixels, so the pixel size also fills the device-independent
            // size, and the horizontal resolution becomes Dpi.
            _imageInfo = new ImageInfo(bitMap.Width, bitMap.Height, bitMap.Width, bitMap.Height, bitMap.HorizontalResolution);
          }
        }
        return _imageInfo;
      }
    }

    public long ImageFileSize
    {
      get
      {
        PlLog.Logger.Info("Getting file size for: " + ImagePath);

        // Returns -1 when the file does not exist and -2 when reading its length throws.
        if (!File.Exists(ImagePath))
        {
          return -1;
        }

        try
        {
          return new FileInfo(ImagePath).Length;
        }
        catch (Exception ex)
        {
          PlLog.Logger.Info("Exception getting file size: " + ex.ToString());
          return -2;

        }

      }
      set
      {
      }
    }

    public BitmapImage ImageThumbnail
    {
      get
      {
        if (_imageThumbnail == null && File.Exists(ImagePath))
        {
          ImageLoaderPool loader = new ImageLoaderPool();
          loader.ImageLoaded += imageLoader_ImageLoaded;
          loader.BeginLoadImageThumbnail(ImagePath, ThumbSize);
          return null;
        }
        return _imageThumbnail;
      }
      set
      {
        _imageThumbnail = value;
        // When set from imageLoader_ImageLoaded this runs on the loader's thread; the bitmap
        // arrives frozen, so it can be used across threads.
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("ImageThumbnail"));
          PropertyChanged(this, new PropertyChangedEventArgs("ImageInfo"));
        }

      }
    }

    private void imageLoader_ImageLoaded(object sender, ImageEventArgs args)
    {
      ImageThumbnail = args.BitmapImage;
    }

    public event PropertyChangedEventHandler PropertyChanged;

  }
}
