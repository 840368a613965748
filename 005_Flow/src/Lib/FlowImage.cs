/*
 * Represents one image file and lazily loads decoded copies of it at several sizes through
 * ImageLoader, each cached in its own field until Clear drops it. The cropped variants pass the
 * public crop and rotation fields to the loader, so those fields must be set before a cropped
 * property is first read. Every load writes the file's orientation into the shared _orientation
 * field, so Orientation reflects whichever load ran last. Changes are raised through
 * INotifyPropertyChanged for binding.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Flow.Lib.ImageUtils;
using Image = System.Windows.Controls.Image;
using System.Windows.Forms;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using System.Windows.Media;

namespace Flow.Lib
{
	public class FlowImage : INotifyPropertyChanged, IDisposable
	{
		protected string _imageFilename = "";
		private bool _imageFileExists = true;
		private int _orientation;

		public FlowImage() : this("") { }

		public FlowImage(string i) 
		{
			// Assigned before the handler below is attached and before anyone can subscribe, so
			// construction raises no notifications.
			ImageFilename = i;
			PropertyChanged += new PropertyChangedEventHandler(FlowImage_PropertyChanged);
		}

    /// <summary>
    /// The crop rectangle and rotation are handed unchanged to ImageLoader.LoadImage by the cropped
    /// getters.
    /// </summary>
    public double CropL;

    public double CropT;

    public double CropW;

    public double CropH;

    public double Red;

    public double Green;

    public double Blue;

    public double Contrast;

    public double Density;

    public double Sharpen;

    public double RotationAngle;

    /// <summary>
    /// Read-only; filled as an out parameter by whichever ImageLoader call ran most recently, and
    /// zero before any load.
    /// </summary>
    public int Orientation
		{
			get { return _orientation; }
		}

    /// <summary>
    /// Gets or sets the filename and path of the image.
    /// </summary>
    /// <value>The _image filename.</value>
    public string ImageFilename
    {
      get
      {
        return _imageFilename;
      }
      set
      {
        _imageFilename = value;
        // Checked once per assignment, so the flag does not follow the file appearing or
        // disappearing later.
        ImageFileExists = File.Exists(_imageFilename);
        OnPropertyChanged("ImageFilename");
      }
    }
    public string ImageFileName
    {
      get
      {
        // Needs a non-empty ImageFilename, since FileInfo rejects the empty path that the
        // parameterless constructor sets.
        FileInfo fi = new FileInfo(ImageFilename);
        return fi.Name;
      }
    }


    protected BitmapImage _quickThumbnail;
    public BitmapImage QuickThumbnail
    {
      get
      {
        if (_quickThumbnail == null) {
          // 25 is the size requested for the smallest tier; 200, 600 and 3600 are used below, and
          // ProcessingImage uses the overload without a size.
          _quickThumbnail = ImageLoader.LoadImage(_imageFilename, 25, out _orientation);
          OnPropertyChanged("QuickThumbnail");
        }
        return _quickThumbnail;
      }
    }
    protected BitmapImage _quickThumbnailCropped;
    public BitmapImage QuickThumbnailCropped
    {
      get
      {
        if (_quickThumbnailCropped == null)
        {
          _quickThumbnailCropped = ImageLoader.LoadImage(_imageFilename, 25, out _orientation, 
            CropL, CropT, CropW, CropH, RotationAngle);
          OnPropertyChanged("QuickThumbnailCropped");
        }
        return _quickThumbnailCropped;
      }
    }

		protected BitmapImage _thumbnail;
		public BitmapImage Thumbnail
		{
			get
			{
			  if (_thumbnail == null)
			  {
			    _thumbnail = ImageLoader.LoadImage(_imageFilename, 200, out _orientation);
			    OnPropertyChanged("Thumbnail");
			  }

			  return _thumbnail;
			}
		}
    protected BitmapImage _thumbnailCropped;
    public BitmapImage ThumbnailCropped
    {
      get
      {
        if (_thumbnailCropped == null)
        {
          // Crop values are captured on first access only; later changes take effect here after
          // Clear or Refresh.
          _thumbnailCropped = ImageLoader.LoadImage(_imageFilename, 200, out _orientation, 
            CropL, CropT, CropW, CropH, RotationAngle);
          OnPropertyChanged("ThumbnailCropped");
        }

        return _thumbnailCropped;
      }
    }

		protected BitmapImage _intermediateImage;
		public BitmapImage IntermediateImage
		{
			get
			{
        if (_intermediateImage == null)
          _intermediateImage = ImageLoader.LoadImage(_imageFilename, 600, out _orientation);
        return _intermediateImage;
			}
		}
    protected BitmapImage _intermediateImageCropped;
    public BitmapImage IntermediateImageCropped
    {
      get
      {
        if (_intermediateImageCropped == null)
          _intermediateImageCropped = ImageLoader.LoadImage(_imageFilename, 600, out _orientation, 
            CropL, CropT, CropW, CropH, RotationAngle);
        return _intermediateImageCropped;
      }
    }

		protected BitmapImage _processingImage;
   
		/// <summary>
		/// Loads the full image on every call without touching the _processingImage cache.
		/// </summary>
		public BitmapImage GetProcessingImage()
		{
			return ImageLoader.LoadImage(_imageFilename, out _orientation);
		}

		public BitmapImage ProcessingImage
		{
			get
			{
        if (_processingImage == null)
          _processingImage = ImageLoader.LoadImage(_imageFilename, out _orientation);
        return _processingImage;
			}
		}
    protected BitmapImage _processingImageCropped;
    public BitmapImage ProcessingImageCropped
    {
      get
      {
        if (_processingImageCropped == null)
          _processingImageCropped = ImageLoader.LoadImage(_imageFilename, 3600, out _orientation, 
            CropL, CropT, CropW, CropH, RotationAngle);
        return _processingImageCropped;
      }
    }

		public double BorderWidth
		{
			get
			{
        // Reading Thumbnail loads it if needed; a thumbnail 200 units wide gives 210.
        if (Thumbnail != null)
          return Thumbnail.Width + 10;
				else
				{
          return 0;
				}
			}
		}

    /// <summary>
    /// Disposes each cached bitmap's stream before dropping the reference so the next getter
    /// reloads; it resets the processing, intermediate and thumbnail caches and the 600 and 200
    /// cropped ones.
    /// </summary>
    public void Clear()
    {
      if (_processingImage != null)
      {
        if (_processingImage.StreamSource != null)
          _processingImage.StreamSource.Dispose();
        _processingImage = null;
      }
      if (_intermediateImage != null)
      {
        if (_intermediateImage.StreamSource != null)
          _intermediateImage.StreamSource.Dispose();
        _intermediateImage = null;
      }
      if (_thumbnail != null)
      {
        if (_thumbnail.StreamSource != null)
          _thumbnail.StreamSource.Dispose();
        _thumbnail = null;
      }
      if (_intermediateImageCropped != null)
      {
        if (_intermediateImageCropped.StreamSource != null)
          _intermediateImageCropped.StreamSource.Dispose();
        _intermediateImageCropped = null;
      }
      if (_thumbnailCropped != null)
      {
        if (_thumbnailCropped.StreamSource != null)
          _thumbnailCropped.StreamSource.Dispose();
        _thumbnailCropped = null;
      }
    }

    public void Refresh()
    {
      Clear();
    }


	  public override bool Equals(object obj)
	  {
	    // Reference equality first, then case-sensitive string equality of filenames, so paths
	    // differing only in letter case count as different images.
	    if (base.Equals(obj))
	      return true;

	    var item = obj as FlowImage;
	    if (item != null && this.ImageFilename == item.ImageFilename)
	      return true;

	  	return false;
	  }

    private void FlowImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Adds a second notification, ImageName, whenever the filename changes.
      if (e.PropertyName == "ImageFilename")
        OnPropertyChanged("ImageName");
    }

    protected void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }

		#region IDisposable Members

		public event PropertyChangedEventHandler PropertyChanged;

		public void Dispose()
		{
		}

		#endregion

    public int UpdateOrientation()
		{
      // Reads the value straight from the file and returns it without storing it in Orientation.
      return ImageLoader.GetExifOrientation(ImageFilename);
		}

    public BitmapImage AdjustLevels(BitmapImage tmpImage, double red, double green, double blue, double density, double contrast, double sharpen, string fileExt)
    {
      // Pure pass-through to ImageLoader that uses none of this instance's state.
      return ImageLoader.AdjustLevels(tmpImage, red, green, blue, density, contrast, sharpen, fileExt);
    }


		public bool ImageFileExists
		{
		  get { return _imageFileExists; }
		  set
		  {
		  	_imageFileExists = value;
		  	// Raised before ImageFilename's own notification when the filename setter runs.
		  	OnPropertyChanged("ImageFileExists");
		  }
		}

	}
}
