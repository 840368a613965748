/*
 * Decodes image files into frozen WPF BitmapImages, at full size or as height-limited thumbnails,
 * and raises ImageLoaded with each result on the calling thread before returning it. Errors are
 * logged through PlLog and return null without the event. Full-size loads may share a Mutex so
 * that several loaders decode one at a time.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows;
using RenteLin.Logging;

namespace RenteLin.ImageCore
{
  public class ImageLoader
  {
    public event ImageEventHandler ImageLoaded;

    /// <summary>
    /// ReadAllBytes opens, reads and closes the file, so the returned stream holds a copy and the
    /// file is not left open.
    /// </summary>
    public static MemoryStream ReadImageToStream(string path)
    {
      return new MemoryStream(File.ReadAllBytes(path));
    }


    /// <summary>
    /// Load image into a memory stream.
    /// </summary>
    public BitmapImage LoadImage(string imagePath)
    {
      return LoadImage(imagePath, null, false);
    }

    /// <summary>
    /// Load image into a memory stream.
    /// </summary>
    public BitmapImage LoadImage(string imagePath, Mutex loadMutex, bool renderOnCompletion )
    {
      BitmapImage image = null;
      bool mutexAcquired = false;

      try
      {
        using (Stream imageStreamSource = ReadImageToStream(imagePath))
        {
          if (loadMutex != null)
          {
            // The mutex is taken only after the file has been read, so disk reads run in parallel
            // and only decoding and the ImageLoaded handlers are serialized. The flag tells
            // finally whether this thread must release it.
            loadMutex.WaitOne();
            mutexAcquired = true;
          }
          image = new BitmapImage();
          image.BeginInit();
          // OnLoad decodes the whole image during EndInit, so the stream can be disposed when the
          // using block ends.
          image.CacheOption = BitmapCacheOption.OnLoad;
          image.StreamSource = imageStreamSource;
          image.EndInit();
          // Freezing makes the bitmap usable from threads other than the one that loaded it.
          image.Freeze();
          if (image != null && ImageLoaded != null)
          {
            ImageLoaded(this, new ImageEventArgs(image, renderOnCompletion));
          }

          return image;
        }
      }
      catch (Exception ex)
      {
        PlLog.Logger.Info("ImageLoader.LoadImage: " + imagePath.ToString() + " Exception: " + ex.ToString());
        return null;
      }
      finally
      {
        if (mutexAcquired)
        {
          loadMutex.ReleaseMutex();
        }
      }

    }

    /// <summary>
    /// Load image into a memory stream.
    /// </summary>
    public BitmapImage LoadImageThumbnail(string imagePath, int thumbSize)
    {

      try
      {
        MemoryStream ms = new MemoryStream();
        using (Stream imageStreamSource = ReadImageToStream(imagePath))
        {
          BitmapImage tmpImage = new BitmapImage();
          tmpImage.BeginInit();
          // Only the height is set, so the width scales with the aspect ratio: a 4000×3000 file
          // with thumbSize 100 decodes to about 133×100.
          tmpImage.DecodePixelHeight = thumbSize;
          tmpImage.StreamSource = imageStreamSource;
          tmpImage.EndInit();
          tmpImage.Freeze();
          PngBitmapEncoder pbe = new PngBitmapEncoder();
          pbe.Frames.Add(BitmapFrame.Create(tmpImage));
          pbe.Save(ms);
        }
        ms.Seek(0, SeekOrigin.Begin);
        BitmapImage img = new BitmapImage();
        img.BeginInit();
        img.StreamSource = ms;
          img.EndInit();
        img.Freeze();
          if (img != null && ImageLoaded != null)
          {
              ImageLoaded(this, new ImageEventArgs(img));
          }
          return img;
      }
      catch (Exception ex)
      {
        PlLog.Logger.Info("ImageLoader.LoadImageThumbnail: " + imagePath.ToString() + " Exception: " + ex.ToString());
        return null;
      }
    }

    /// <summary>
    /// Load image into a memory stream.
    /// </summary>
    public BitmapImage LoadImageThumbnailA(string imagePath, int thumbSize)
    {

      try
      {
        BitmapImage img = new BitmapImage();
        img.BeginInit();
        img.DecodePixelHeight = thumbSize;
        img.CacheOption = BitmapCacheOption.Default;
        // new Uri needs an absolute path; a relative one throws UriFormatException, which is
        // logged and yields null.
        img.UriSource = new Uri(imagePath);
        img.EndInit();
        img.Freeze();
        if (img != null && ImageLoaded != null)
        {
          ImageLoaded(this, new ImageEventArgs(img));
        }

        return img;
      }
      catch (Exception ex)
      {
        PlLog.Logger.Info("ImageLoader.LoadImageThumbnail: " + imagePath.ToString() + " Exception: " + ex.ToString());
        return null;
      }
    }


  }

}
