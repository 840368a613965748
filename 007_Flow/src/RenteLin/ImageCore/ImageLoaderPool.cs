/*
 * Runs image loads on newly started background threads and re-raises each loader's ImageLoaded as
 * its own, on that thread. Full-size loads share one mutex, so their decoding is serialized.
 */
using System.Threading;
using RenteLin.Logging;

namespace RenteLin.ImageCore
{
  public class ImageLoaderPool
  {

    public event ImageEventHandler ImageLoaded;


    protected Mutex _loadingMutex = new Mutex();

    protected ImageLoader _currentImageLoader;

    private readonly object _loaderLock = new object();


    public bool CancelOnNewLoad { get; set; }

    #region Public Methods

    public void BeginLoadImage(string imagePath, bool renderWhenFinished)
    {
      Thread t = new Thread(new ThreadStart(delegate { LoadImage(imagePath, renderWhenFinished); }));
      t.Priority = ThreadPriority.BelowNormal;
      t.Start();
    }

    public void LoadImage(string imagePath, bool renderWhenFinished)
    {
      ImageLoader loader = new ImageLoader();
      loader.ImageLoaded += loader_ImageLoaded;
      lock (_loaderLock)
      {
        // Unhooking the previous loader means a load superseded by a newer one still runs, but a
        // result it produces after this point is not forwarded.
        if (_currentImageLoader != null)
        {
          _currentImageLoader.ImageLoaded -= loader_ImageLoaded;
        }
        _currentImageLoader = loader;
      }
      loader.LoadImage(imagePath, _loadingMutex, renderWhenFinished);

    }

    void loader_ImageLoaded(object sender, ImageEventArgs args)
    {
      if (ImageLoaded != null)
      {
        ImageLoaded(this, args);
      }
    }

    public void BeginLoadImageThumbnail(string imagePath, int thumbSize)
    {
      Thread t = new Thread(new ThreadStart(delegate { LoadImageThumbnail(imagePath, thumbSize); }));
      // Thumbnails run at Lowest priority, below the BelowNormal used for full-size loads.
      t.Priority = ThreadPriority.Lowest;
      t.Start();
    }

    public void LoadImageThumbnail(string imagePath, int thumbSize)
    {
      _currentImageLoader = new ImageLoader();
      _currentImageLoader.ImageLoaded += loader_ImageLoaded;
      _currentImageLoader.LoadImageThumbnail(imagePath, thumbSize);
    }

    #endregion
  }
}
