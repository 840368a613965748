/*
 * Polls a directory once a second on an AsyncWorker BackgroundWorker and reports image files that
 * appeared or vanished. The first scan only records the files present and raises SeedHotfolder;
 * later scans compare against the stored list and raise ImageFilesAdded and ImageFilesRemoved.
 * HotfolderDirectory must be set before Start, because each scan lists HotfolderDirectoryInfo.
 * Start and Stop drive the worker and mirror its state in IsRunning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Flow.Lib.AsyncWorker;
using Flow.Lib.Helpers;
using Image = System.Windows.Controls.Image;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Media;
using Flow.Lib;
using NLog;

namespace Flow.Lib
{
	public class HotFolderWatcher
	{
		private string _hotfolderDirectory;

    static Logger logger = LogManager.GetCurrentClassLogger();

    public HotFolderWatcher(BackgroundWorker worker)
    {
    	BackgroundWorker = worker;
      // The worker runs the scanner loop, which checks ShouldRun before each scan.
      BackgroundWorker.DoWork = () =>
            {
              HotfolderScanner();
            };
      // Entries are upper case with a leading dot because the scanner compares them with
      // upper-cased extensions; a replacement list must use the same form.
      ImageFormats = new List<string>(new[] { ".JPG", ".JPEG", ".PNG" });
		}

    public event EventHandler<Flow.Lib.Helpers.EventArgs<string>> ImageFileAdded;
    public event EventHandler<Flow.Lib.Helpers.EventArgs<string>> ImageFileRemoved;

  	public bool IsRunning { get; set; }

		public string HotfolderDirectory
		{
			get
			{
				return _hotfolderDirectory;
			}
			set
			{
				_hotfolderDirectory = value;
				// A null value throws here from the DirectoryInfo constructor.
				HotfolderDirectoryInfo = new DirectoryInfo(_hotfolderDirectory);
			}
		}

  	public DirectoryInfo HotfolderDirectoryInfo { get; private set; }
    BackgroundWorker BackgroundWorker;


    Dictionary<string, bool> _knownFiles = new Dictionary<string, bool>();

    public Dictionary<string, bool> KnownFiles
    {
      get { return _knownFiles; }
      set { _knownFiles = value; }
    }

    public List<string> ImageFormats { get; set; }

    public void Start()
    {
      BackgroundWorker.Start();
			IsRunning = true;
    }

    public void Stop()
    {
      BackgroundWorker.Stop();
    	IsRunning = false;
    }

    public IEnumerable<string> CurrentImageFileList { get; set; }

    public void HotfolderScanner()
    {
      try
      {
        // The try wraps the whole loop, so any exception from a scan, including a failed directory
        // check, is logged and ends polling.
        while (BackgroundWorker.ShouldRun)
        {
          ScanHotfolderForChanges();
          Thread.Sleep(1000);
        }
      }
      catch (Exception ex)
      {
        logger.ErrorException("Exception occured.", ex);
      }
    }
    /// <summary>
    /// Starting with an empty delegate lets the raising methods below call these without a null
    /// check.
    /// </summary>
    public event EventHandler<Flow.Lib.Helpers.EventArgs<IEnumerable<string>>> ImageFilesAdded = 
      (s, e) => { };
    public event EventHandler<Flow.Lib.Helpers.EventArgs<IEnumerable<string>>> SeedHotfolder = 
      (s, e) => { };
    public event EventHandler<Flow.Lib.Helpers.EventArgs<IEnumerable<string>>> ImageFilesRemoved = 
      (s, e) => { };

    public void ScanHotfolderForChanges()
    {
      new Validator().DirectoryExists(HotfolderDirectory).Validate();
      // Only the top-level directory is listed; photo.jpeg gives .JPEG and is kept, while
      // photo.gif is dropped.
      IEnumerable<string> hotfolderFiles = HotfolderDirectoryInfo.GetFiles().Where(f => ImageFormats.Contains(f.Extension.ToUpper())).Select(f => f.FullName);

      if (CurrentImageFileList == null)
      {
        CurrentImageFileList = hotfolderFiles;
        // An empty directory on the first scan raises nothing.
        if (CurrentImageFileList.Count() > 0)
          OnSeedHotfolder(CurrentImageFileList);
      }
      else
      {
        // Except compares full paths as strings, so a renamed file counts as one removal plus one
        // addition.
        var addedFiles = hotfolderFiles.Except(CurrentImageFileList);
        var removedFiles = CurrentImageFileList.Except(hotfolderFiles);
        var refreshList = false;

        if (addedFiles.Count() > 0)
        {
          OnImagefilesAdded(addedFiles);
          refreshList = true;
        }

        if (removedFiles.Count() > 0)
        {
          OnImagefilesRemoved(removedFiles);
          refreshList = true;
        }

        if (refreshList)
          CurrentImageFileList = hotfolderFiles;
      }
    }

    public bool FilenameIsImage(string filename)
    {
      // Upper-cases both sides, so "A.png" matches a ".PNG" or ".png" entry; any name ending in
      // the format text matches.
      return ImageFormats.Any(f => filename.ToUpper().EndsWith(f.ToUpper()));
    }

		protected void OnImagefileAdded(string filename)
    {
	    if (ImageFileAdded != null)
	      ImageFileAdded(this, new EventArgs<string>(filename));
    }

		protected void OnImagefileRemoved(string filename)
		{
		  if (ImageFileRemoved != null)
		    ImageFileRemoved(this, new EventArgs<string>(filename));
		}

    protected void OnImagefilesAdded(IEnumerable<string> filenames)
    {
      ImageFilesAdded(this, new EventArgs<IEnumerable<string>>(filenames));
    }

    protected void OnSeedHotfolder(IEnumerable<string> filenames)
    {
      SeedHotfolder(this, new EventArgs<IEnumerable<string>>(filenames));
    }

    protected void OnImagefilesRemoved(IEnumerable<string> filenames)
    {
      ImageFilesRemoved(this, new EventArgs<IEnumerable<string>>(filenames));
    }

  }
}
