using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Flow.Schema.Utility;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Model;
using Flow.Model.Capture;
using Flow.Model.Settings;
using Flow.View.Capture;
using Flow.View.Dialogs;
using System.IO;
using Flow.Controller;
using NLog;
using IImageFactory = WPFControls.Core.IImageFactory;
using System.Threading;
using System.Text.RegularExpressions;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace Flow.Lib
{
	public class HotFolderController
	{
		#region Private Fields
		
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private HotFolderPanel HotFolderPanel { get; set; }
		private HotFolderWatcher HotFolderWatcher { get; set; }
		private ConfigRepository ConfigRepository { get; set; }
        internal FlowMasterDataContext FlowMasterDataContext { get; set; }
        internal FlowController FlowController { get; set; }
		
		#endregion

		#region Member Properties

        public HotfolderImages HotfolderImages { get; set; }
		public Flow.Model.HotfolderImage CurrentHotfolderImage { get; set; }

		#endregion

		#region Events

		public event EventHandler<EventArgs<Flow.Model.HotfolderImage>> SelectedHotfolderImageChanged;
		public event EventHandler<EventArgs<Flow.Model.HotfolderImage>> NewHotfolderImageAdded;
		public event EventHandler<EventArgs<Collection<string>>> HotfolderImageAssigned = (a, b) => { };
		public event EventHandler<EventArgs<Collection<string>>> HotfolderGroupImageAssigned = (a, b) => { };
		public event EventHandler<EventArgs<Collection<string>>> HotfolderImageDeleted = (a, b) => { };
		public string LastUnassignedImage = "";
        #endregion

        #region Constructor & Initializer

        public HotFolderController(HotFolderWatcher w, ConfigRepository c, HotfolderImages hi)
		{
			this.HotFolderWatcher = w;
			this.HotFolderWatcher.ImageFileAdded += new EventHandler<EventArgs<string>>(HotFolderWatcher_ImageFileAdded);
			this.HotFolderWatcher.ImageFileRemoved += new EventHandler<EventArgs<string>>(HotFolderWatcher_ImageFileRemoved);
			this.HotFolderWatcher.ImageFilesAdded += new EventHandler<EventArgs<IEnumerable<string>>>(this.HotFolderWatcher_ImageFilesAdded);
			this.HotFolderWatcher.SeedHotfolder += new EventHandler<EventArgs<IEnumerable<string>>>(this.HotFolderWatcher_SeedHotfolder);
			this.HotFolderWatcher.ImageFilesRemoved += new EventHandler<EventArgs<IEnumerable<string>>>(HotFolderWatcher_ImageFilesRemoved);
			this.ConfigRepository = c;
            this.HotfolderImages = hi;
		}

		public void Main(HotFolderPanel pnl)
		{
			this.HotFolderPanel = pnl;

			this.HotFolderPanel.ImageImport += new EventHandler(ImageImport);
			this.HotFolderPanel.SelectedHotfolderImageChanged += new EventHandler<EventArgs<Flow.Model.HotfolderImage>>(pnl_SelectedHotfolderImageChanged);
			this.HotFolderPanel.HotfolderImageAssigned += new EventHandler<EventArgs<Collection<string>>>(pnl_HotfolderImageAssigned);
			this.HotFolderPanel.HotfolderGroupImageAssigned += new EventHandler<EventArgs<Collection<string>>>(pnl_HotfolderGroupImageAssigned);
			this.HotFolderPanel.HotfolderImageDeleted += new EventHandler<EventArgs<Collection<string>>>(pnl_HotfolderImageDeleted);
			this.HotFolderPanel.SetDataContext(this.HotfolderImages);

			if (!this.HotFolderWatcher.IsRunning)
			{
				StartHotfolderWatcher();
			}
		}
		/// <summary>
		/// Changes the hotfolder watched directory to the value of the parameter
		/// </summary>
		/// <param name="hotFolderDir"></param>
		public void ChangeHotfolderWatcher(string hotFolderDir)
		{
			if (HotFolderWatcher != null)
			{
				logger.Info("Hotfolder watcher directory changed from '{0}' to '{1}'", HotFolderWatcher.HotfolderDirectory, hotFolderDir);
				HotFolderWatcher.HotfolderDirectory = hotFolderDir;
			}
		}

		protected void StartHotfolderWatcher()
		{
			// A null preference falls back to the default folder, and that value is saved so later
			// starts read it directly.
			string hotFolderDir = FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory;

			if (hotFolderDir == null)
			{
				hotFolderDir = FlowContext.FlowHotFolderDirPath;
				FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory = hotFolderDir;
				FlowMasterDataContext.SubmitChanges();
			}

			HotFolderWatcher.HotfolderDirectory = hotFolderDir;
			HotFolderWatcher.Start();
			logger.Info("Started Hotfolder watcher: directory='{0}'", HotFolderWatcher.HotfolderDirectory);
		}


		/// <summary>
		/// Validates the hotfolder directory
		/// </summary>
		/// <param name="appConfig"></param>
		protected void ValidateHotfolderDirectory(ApplicationConfig appConfig)
		{			
			// The configured folder is always forced to the default path, and the folder is
			// created if it does not exist. The config is saved only when the value changed.
			if (appConfig.HotfolderDirectory != FlowContext.FlowHotFolderDirPath)
			{
				//the hotfolder directory will be fixed and cannot be changed by the user, this is a work around so tool works on all machines
				appConfig.HotfolderDirectory = FlowContext.FlowHotFolderDirPath;
				
				if (!Directory.Exists(appConfig.HotfolderDirectory))//if the directory does not exist
				{
					//create the directory
					Directory.CreateDirectory(appConfig.HotfolderDirectory);
				}
				ConfigRepository.Save(appConfig);//shoud always save just to be consistant with tablet version
			}
		}
		#endregion

		#region Event Handlers
		internal void AssignAllImages()
		{
			//assign all images at a high level since the record controller can be a bit slow sometimes with a big list of subjects
			HotFolderPanel.AssignAllImages();
		}

		private void pnl_SelectedHotfolderImageChanged(object sender, EventArgs<Flow.Model.HotfolderImage> e)
		{
			CurrentHotfolderImage = e.Data;
			// CurrentHotfolderImage is set even when the image is null. The outward event fires
			// only for a non-null image.
			OnSelectedHotfolderImageChanged((e == null) ? null : e.Data);
		}

		protected void OnSelectedHotfolderImageChanged(Flow.Model.HotfolderImage image)
		{
			if (image != null)
			{
				logger.Info("Selected Hotfolder image changed to '{0}'", (image.ImageFilename == null) ? "<null>" : image.ImageFilename);
				SelectedHotfolderImageChanged(this, new EventArgs<Flow.Model.HotfolderImage>(image));
			}
		}

		private void HotFolderWatcher_ImageFileAdded(object sender, EventArgs<string> e)
		{
			//handle UI updates on the dispatcher queue
            HotFolderPanel.Dispatcher.Invoke(new Action(() =>
				{
					// The watcher raises these events off the UI thread. Every change to the bound
					// collection and the listbox is therefore made inside Dispatcher.Invoke, which
					// blocks the watcher until it is done.
					var hotfolderImage = new Flow.Model.HotfolderImage(e.Data);
					HotfolderImages.Insert(0, hotfolderImage);

					//set the selected image to the new image
					HotFolderPanel.HotfolderListbox.SelectedIndex = 0;
					NewHotfolderImageAdded(this, new EventArgs<Flow.Model.HotfolderImage>(hotfolderImage));
				}));
		}

		private void HotFolderWatcher_ImageFileRemoved(object sender, EventArgs<string> e)
		{
			//handle UI updates on the dispatcher queue
			HotFolderPanel.Dispatcher.Invoke(new Action(
				delegate()
				{
					//if the removed hotfolder image was in our collection, remove it
					if (HotfolderImages.Any(i => i.ImageFilename == e.Data))
						HotfolderImages.Remove(new Flow.Model.HotfolderImage(e.Data));

					//if the selected image wasnt set automatically, manually select the first image
					if (HotFolderPanel.HotfolderListbox.SelectedIndex == -1)
						HotFolderPanel.HotfolderListbox.SelectedIndex = 0;
				}));
		}

		private void HotFolderWatcher_SeedHotfolder(object sender, EventArgs<IEnumerable<string>> e)
		{
			//handle UI updates on the dispatcher queue
			HotFolderPanel.Dispatcher.Invoke(new Action(() =>
			{
				Flow.Model.HotfolderImage hotfolderImage = null;
				foreach (string fileName in e.Data)
				{
					//log a debug message
					logger.Info("Adding image to hotfolder: fileName='{0}'", fileName);

					hotfolderImage = new Flow.Model.HotfolderImage(fileName);
					// Seeding appends in the given order. The added event fires once, for the last
					// file, and carries null when the seed list is empty.
					HotfolderImages.Insert(HotfolderImages.Count, hotfolderImage);
				}

				//invoke new image added
				NewHotfolderImageAdded(this, new EventArgs<Flow.Model.HotfolderImage>(hotfolderImage));
			}));
		}

		/// <summary>
		/// Handles ImageFilesAdded event from hotfolder watcher.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HotFolderWatcher_ImageFilesAdded(object sender, EventArgs<IEnumerable<string>> e)
		{
			//handle UI updates on the dispatcher queue
			HotFolderPanel.Dispatcher.Invoke(new Action(() =>
			{
				logger.Info("Hotfolder watcher detected new files added");
				if (HotfolderImages.Count > 0)
				{
					// Tracks the image whose added event is raised after the loop. The loop resets
					// it to null after every file, so no event fires for any file in this branch.
					Flow.Model.HotfolderImage hotfolderImage = null;
					foreach (string fileName in e.Data)
					{
						// Only small batches wait for the file size to settle. A batch of three or
						// more is added at once, so nothing delays a folder that already holds
						// many files when watching starts. The count enumerates e.Data again on
						// every pass.
						if (e.Data.Count() < 3)//only if a few files are dropped into the folder, this seems to help with sometimes large files that are in the folder when the monitor is started
						{
							//report image length, wait until the number is the same at the end after each image, important if working with many images
							long length = new FileInfo(fileName).Length;
							// The loop leaves only when two reads taken at least 200 ms apart give
							// the same length. A file that keeps growing holds the dispatcher
							// call, and so the UI, until it stops.
							Thread.Sleep(500);//wait for .5 seconds just to see if the image size changes
							while (length != (new FileInfo(fileName).Length))// while the image is changing
							{
								Thread.Sleep(200);//sleep 200ms so we dont hog CPU
								length = new FileInfo(fileName).Length;
							}
						}

						//log a debug message
						logger.Info("Adding image to hotfolder: fileName='{0}'", fileName);

						hotfolderImage = new Flow.Model.HotfolderImage(fileName);//create image
						// When the list already has images, new ones go to the top so the newest
						// capture is at index 0, where the selection below is placed.
						HotfolderImages.Insert(0, hotfolderImage);//add image

                        // Auto-assignment runs once per file, in arrival order, while still on the
                        // UI thread. It may show dialogs and move the current subject.
                        AutoAssign(fileName);

                        hotfolderImage = null;
                    }

					//invoke new image added
					if (hotfolderImage != null)
						NewHotfolderImageAdded(this, new EventArgs<Flow.Model.HotfolderImage>(hotfolderImage));

				}
				else
				{
					// This branch runs when the list was empty before this batch. Files are
					// appended in the order given, and each one raises its own added event before
					// it is auto-assigned.
					foreach (string fileName in e.Data)
					{
						if (e.Data.Count() < 3)//only if a few files are dropped into the folder, this seems to help with sometimes large files that are in the folder when the monitor is started
						{
							//report image length, wait until the number is the same at the end after each image, important if working with many images
							long length = new FileInfo(fileName).Length;
							Thread.Sleep(500);//wait for .5 seconds just to see if the image size changes
							while (length != (new FileInfo(fileName).Length))// while the image is changing
							{
								Thread.Sleep(200);//sleep 200ms so we dont hog CPU
								length = new FileInfo(fileName).Length;
							}
						}

						//log a debug message
						logger.Info("Adding image to hotfolder: fileName='{0}'", fileName);

						Flow.Model.HotfolderImage hotfolderImage = new Flow.Model.HotfolderImage(fileName);//create image
						HotfolderImages.Add(hotfolderImage);//add image

						//invoke new image added
						NewHotfolderImageAdded(this, new EventArgs<Flow.Model.HotfolderImage>(hotfolderImage));
                        AutoAssign(fileName);

                    }
				}
				
				//select the first image
                HotFolderPanel.HotfolderListbox.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// Assigns a newly arrived file to a subject. There are two independent passes. The first
        /// assigns to whatever subject is current when the image-loaded trigger is on. The second,
        /// run when the file-name trigger or SmartShooter is on, first moves to a subject by a
        /// ticket code found in the name. Both passes can run for the same file.
        /// </summary>
        private void AutoAssign(string fileName)
        {
            // Without an open project there are no trigger settings and no subjects, so nothing is
            // assigned.
            if (FlowController.ProjectController.CurrentFlowProject == null)
            {
                return;
            }
			if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting((int)EventTrigger.Tag.HotfolderImageLoaded) == true)
			{
				//if image should not be assigned then return
				if (FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects == false)
				{
					return;
				}
				//avoid double assignment
				if (fileName == LastUnassignedImage)
				{
					return;
				}

				//check for edit mode
				if (FlowController.CaptureController.SubjectRecordController.CollectionNavigator.EditState == Flow.Controls.View.RecordDisplay.EditState.Edit)
				{
					FlowMessageBox fmb = new FlowMessageBox ("Warning!", "You are in Edit mode and cannot assign an image until record is saved.");
					fmb.ShowDialog ();
					return;
				}
				else
				{
					var imagesToAssign = new System.Collections.ObjectModel.Collection<string>();
					imagesToAssign.Add(fileName);
					HotfolderImageAssigned(this, new EventArgs<System.Collections.ObjectModel.Collection<string>>(imagesToAssign));
					FlowController.CaptureController.ShowCurrentSubjectSelectedImage();
				}
			}
			if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting((int)EventTrigger.Tag.FileNamePatternDetected) == true || FlowMasterDataContext.PreferenceManager.Capture.SmartShooter)
			{
				//if image should not be assigned then return
				if (FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects == false)
				{
					return;
				}
				//avoid double assignment
				if (fileName == LastUnassignedImage)
				{
					return;
				}

				//check for edit mode
				if (FlowController.CaptureController.SubjectRecordController.CollectionNavigator.EditState == Flow.Controls.View.RecordDisplay.EditState.Edit)
				{
					FlowMessageBox fmb = new FlowMessageBox("Warning!", "You are in Edit mode and cannot assign an image until record is saved.");
					fmb.ShowDialog();
					return;
				}

				// The candidates are tried in a fixed order: after the last space, after the last
				// dash, after the last underscore, then the last 8 and the last 11 characters of
				// the name. The first one that GotoTicketID accepts wins. For example, "Smith
				// 12345678.jpg" tries "12345678" first.
				bool found = false;
				if (!found)
				{
					// look for an 8 or 11 character string after the last space
					if (fileName.Contains(" "))
					{
						// The containment checks look at the whole path, but the split uses only
						// the file name without its extension. If the separator appears only in a
						// folder name, the "last part" is the whole name, which is still tried
						// when its length is 8 or 11.
						string pattern = Path.GetFileNameWithoutExtension(fileName).Split(' ').LastOrDefault();
						// if we have a match then goto that ticket
						if (pattern.Length == 8 || pattern.Length == 11) {
							found = FlowController.ProjectController.GotoTicketID(pattern);
						}
					}
				}
				if (!found)
				{
					// look for an 8 or 11 character string after the last dash
					if (fileName.Contains("-"))
					{
						string pattern = Path.GetFileNameWithoutExtension(fileName).Split('-').LastOrDefault();
						// if we have a match then goto that ticket
						if (pattern.Length == 8 || pattern.Length == 11)
						{
							found = FlowController.ProjectController.GotoTicketID(pattern);
						}
					}
				}
				if (!found)
				{
					// look for an 8 or 11 character string after the last underscore
					if (fileName.Contains("_"))
					{
						string pattern = Path.GetFileNameWithoutExtension(fileName).Split('_').LastOrDefault();
						// if we have a match then goto that ticket
						if (pattern.Length == 8 || pattern.Length == 11)
						{
							found = FlowController.ProjectController.GotoTicketID(pattern);
						}
					}
				}
				if (!found)
				{
					// default is to look for an 8 character string
					string pattern = Path.GetFileNameWithoutExtension(fileName).Right(8);
					// if we have a match then goto that ticket
					if (pattern.Length == 8)
					{
						found = FlowController.ProjectController.GotoTicketID(pattern);
					}
				}
				if (!found)
				{
					// default is to look for an 11 character string
					string pattern = Path.GetFileNameWithoutExtension(fileName).Right(11);
					// if we have a match then goto that ticket
					if (pattern.Length == 11)
					{
						found = FlowController.ProjectController.GotoTicketID(pattern);
					}
				}

				// The image is assigned only after a ticket lookup succeeded, so it goes to the
				// subject GotoTicketID made current.
				if (found)
				{
					var imagesToAssign = new System.Collections.ObjectModel.Collection<string>();
					imagesToAssign.Add(fileName);
					HotfolderImageAssigned(this, new EventArgs<System.Collections.ObjectModel.Collection<string>>(imagesToAssign));
					FlowController.CaptureController.ShowCurrentSubjectSelectedImage();
				}
			}
        }

		/// <summary>
		/// Handles ImageFilesRemoved event from HotfolderWatcher.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HotFolderWatcher_ImageFilesRemoved(object sender, EventArgs<IEnumerable<string>> e)
		{
			//handle UI updates on the dispatcher queue
			HotFolderPanel.Dispatcher.Invoke(new Action(() =>
			{
				logger.Info("Hotfolder watcher detected files removed");
				foreach (string fileName in e.Data)
				{
					//log a debug message
					logger.Info("Removing deleted image from Hotfolder: fileName='{0}'", fileName);

					var img = HotfolderImages
						.Where(h => h.ImageFilename == fileName)
						.FirstOrDefault();
					if (img == null)
						continue;
					HotfolderImages.Remove(img);


                    // The image is cleared only after it has left the bound collection, so the
                    // list never shows a cleared item.
                    img.Clear();
					img = null;
				}

				//select the first image
				if (HotFolderPanel.HotfolderListbox.SelectedIndex == -1)
					HotFolderPanel.HotfolderListbox.SelectedIndex = 0;
			}));
		}

		private void pnl_HotfolderImageAssigned(object sender, EventArgs<System.Collections.ObjectModel.Collection<string>> e)
		{
			OnHotfolderImageAssigned(e.Data);
		}

		private void pnl_HotfolderGroupImageAssigned(object sender, EventArgs<System.Collections.ObjectModel.Collection<string>> e)
		{
			OnHotfolderGroupImageAssigned(e.Data);
		}

		private void pnl_HotfolderImageDeleted(object sender, EventArgs<System.Collections.ObjectModel.Collection<string>> e)
		{
			OnHotfolderImageDeleted(e.Data);
		}

		protected void OnHotfolderImageAssigned(System.Collections.ObjectModel.Collection<string> imageFileNames)
		{
			logger.Info("Hot Folder Image Assigned");


			bool bail = false;

            // The online count check runs only when every link is present, auto-SYDEVEX and the
            // preference are on, and the current subject has a SYDEVEX subject ID. Otherwise the
            // image is assigned without any warning.
            if (FlowController != null && FlowController.ProjectController != null && FlowController.ProjectController.CurrentFlowProject != null &&
                FlowController.ProjectController.AutoSYDEVEXIsOn && FlowController.ProjectController.CurrentFlowProject.SubjectList != null && 
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.CompareLocalAndSydevexImageCounts &&
                FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem != null && 
                !string.IsNullOrEmpty(FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID))
            {
                logger.Info("CompareLocalAndSydevexImageCounts");
                //if point is enabled
                //if subject has a sydevex id
                //if checkpicim counts enabled

                //call to check counts
                if (FlowController.PLICAPIController != null)
                {
                    // The online lookup runs on a background STA thread so the UI thread isn't
                    // blocked by the request. The confirmation dialog is marshalled back to the
                    // project's main dispatcher.
                    DispatcherFrame frame = new DispatcherFrame();
                    Thread s = new Thread(() =>
                    {
                        Flow.Controller.Project.SYDEVEXSubject ps = FlowController.PLICAPIController.GetSYDEVEXSubject(FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SydevexSubjectID);

                        // The warning appears only when the online count is positive and larger
                        // than the number of images the current subject already holds locally.
                        if (ps != null && ps.photos_count > 0 && ps.photos_count > FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.ImageList.Count)
                        {
                            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                FlowMessageBox msg = new FlowMessageBox("Multiple Subject Record Warning", "This subject already has images loaded in SYDEVEX Cloud.\nPlease verify images are linked to correct subject.\n\nAre you sure you want to assign images to this subject?");
                                msg.buttonCancel.Content = "NO, Cancel";
                                msg.buttonOkay.Content = "YES, Assign Image";

                                if (msg.ShowDialog() != true)
                                {
                                    // bail is written on the main dispatcher before the frame
                                    // below ends, so the check after it sees the user's answer.
                                    bail = true;
                                    return;
                                }
                            }));
                        }
                        frame.Continue = false;
                    });
                    s.SetApartmentState(System.Threading.ApartmentState.STA);
                    s.IsBackground = true;
                    s.Start();
                    Dispatcher.PushFrame(frame);
                }
            }

            if (bail)
            {
                return;
            }

            
            // After the assignment is raised, the capture view refreshes its SYDEVEX image numbers.
            HotfolderImageAssigned(this, new EventArgs<Collection<string>>(imageFileNames));
            FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false);
        }

		protected void OnHotfolderGroupImageAssigned(System.Collections.ObjectModel.Collection<string> imageFileNames)
		{
			HotfolderGroupImageAssigned(this, new EventArgs<Collection<string>>(imageFileNames));
		}

		protected void OnHotfolderImageDeleted(System.Collections.ObjectModel.Collection<string> imageFileNames)
		{
			HotfolderImageDeleted(this, new EventArgs<Collection<string>>(imageFileNames));
		}

		#endregion

		#region Import Methods

		internal void ImageImport(object sender, EventArgs e)
		{
            var importImages = new Flow.View.Dialogs.ImportImages(FlowController.ProjectController) as System.Windows.Window;
            importImages.ShowDialog();
        }

		#endregion

		#region Combine Files
		/// <summary>
		/// Writes fileA, then fileB, then a 25-character trailer: "12345" followed by fileA's
		/// length padded to 20 digits. For example, a 1024-byte fileA gives the trailer "12345"
		/// then "00000000000000001024". A reader can find where fileB starts by reading the last 25
		/// bytes.
		/// </summary>
		public void CombineMultipleFilesIntoSingleFile(string fileA, string fileB, string outputFilePath)
		{
			using (var output = File.Create(outputFilePath))
			{
				// First file
				long offset = 0L;
				using (var input = File.OpenRead(fileA))
				{
					input.CopyTo(output);
				}
				// This is measured after the first copy, so it equals fileA's size, which is the
				// offset of fileB's first byte.
				offset = output.Length;

				// Second file
				using (var input = File.OpenRead(fileB))
				{
					input.CopyTo(output);
				}

				// Offset to as the last line
				using (var inStream = new MemoryStream())
				{
					string toWrite = "12345" + offset.ToString().PadLeft(20, '0');
					// The writer is not disposed, because that would close inStream before it is
					// copied. Flush and rewinding to 0 are both needed so the copy writes the
					// trailer.
					StreamWriter writer = new StreamWriter(inStream);

					writer.Write(toWrite);
					writer.Flush();
					inStream.Position = 0L;
					inStream.CopyTo(output);
				}
				output.Close();
			}
		}
		/// <summary>
		/// Returns true only when the ticket's subject became current and the assignment was
		/// raised. Edit mode, an empty or mismatched current subject, a missing permission, or a
		/// recently unassigned file all return false. The ticket match ignores case.
		/// </summary>
		public bool AssignImage(string ticketCode, string filePath)
		{
			//check for edit mode
			if (FlowController.CaptureController.SubjectRecordController.CollectionNavigator.EditState == Flow.Controls.View.RecordDisplay.EditState.Edit)
			{
				FlowMessageBox fmb = new FlowMessageBox("Warning!", "You are in Edit mode and cannot assign an image until record is saved.");
				fmb.ShowDialog();
				return false;
			}
			bool gotttargetTicket = FlowController.ProjectController.GotoTicketID(ticketCode);

			// must be on the subject with the ticket code
			if (FlowController.ProjectController.CurrentFlowProject.SubjectList.Count == 0)
				return false;
			if (FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem == null)
				return false;
			if (FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.TicketCode.ToLower() != ticketCode.ToLower())
				return false;

			//if image should not be assigned then return
			if (FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects== false)
				return false;
			//avoid double assignment
			if (filePath == LastUnassignedImage)
				return false;

			var imagesToAssign = new System.Collections.ObjectModel.Collection<string>();
            imagesToAssign.Add(filePath);

            // Callers on an STA thread raise the event directly. Any other thread goes through the
            // project's main dispatcher, because the handlers and ShowCurrentSubjectSelectedImage
            // touch UI objects.
            if (Thread.CurrentThread.ApartmentState == ApartmentState.STA)
            {
                HotfolderImageAssigned(this, new EventArgs<System.Collections.ObjectModel.Collection<string>>(imagesToAssign));
                FlowController.CaptureController.ShowCurrentSubjectSelectedImage();
            }
            else
            {
                FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    HotfolderImageAssigned(this, new EventArgs<System.Collections.ObjectModel.Collection<string>>(imagesToAssign));
                    FlowController.CaptureController.ShowCurrentSubjectSelectedImage();
                }));
            }
            return true;
		}
		/// <summary>
		/// Reads the configured EXIF source tag and uses its text as a ticket code. If no subject
		/// has that code, it creates a placeholder subject flagged for merge, and then assigns the
		/// image.
		/// </summary>
		public void AutoAssignBasedOnMetadata (string filePath)
		{
			if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchAutoAssign == false)
				return;
			if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchSourceField == null)
				return;
			if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchDestinationField == null)
				return;

			Flow.Lib.Preferences.ExifField sourceField = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchSourceField;
			Flow.Lib.Preferences.ExifField destinationField = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.MetaMatchDestinationField;
			string metaValue = "";
			try
			{
				using (var reader = new ExifLib.ExifReader(filePath))
				{
					// The tag is first read as raw bytes and decoded as ASCII, with the "ASCII"
					// marker, NULs and asterisks trimmed. If that fails, it is read again as a
					// string. Any read failure leaves metaValue empty, and the method then returns
					// without assigning.
					try
					{
						byte[] byteCode;
						reader.GetTagValue(UInt16.Parse(sourceField.Id), out byteCode);
						metaValue = Encoding.ASCII.GetString(byteCode).Replace("ASCII", "").Trim(new char[] { '\0' })
							.Trim(new char[] { '*' });
						reader.Dispose();
					}
					catch (Exception)
					{
						try
						{
							reader.GetTagValue(UInt16.Parse(sourceField.Id), out metaValue);
							reader.Dispose();
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (Exception)
			{

			}
			if (String.IsNullOrEmpty(metaValue))
				return;

			// Known prefixes are stripped, and then escaped and real NULs, literal "\n" and
			// "UNICODE" markers are removed. This lets tags from different writers still match a
			// ticket code.
			if (metaValue.ToLower().StartsWith(".nst."))
			{
				metaValue = metaValue.Replace(".nst.", "").Replace(".NST.", "");
			}
			if (metaValue.ToLower().StartsWith(".s."))
			{
				metaValue = metaValue.Replace(".s.", "").Replace(".S.", "");
			}
			metaValue = metaValue.Replace("\\0", "");
			metaValue = metaValue.Replace("\0", "");
			metaValue = metaValue.Replace("\\n", "");
			metaValue = metaValue.Trim(new char[] { '\0' });
			metaValue = metaValue.Trim();
			metaValue = metaValue.Replace("UNICODE","");

			// The subject list is copied with ToList before searching, and the match ignores case.
			Subject subj = FlowController.ProjectController.CurrentFlowProject.SubjectList.ToList()
				.FirstOrDefault(subject => subject.TicketCode.ToUpper() == metaValue.ToUpper());
			if (subj == null)
			{
				// A new subject needs every required field set before it is saved. String fields
				// get "No Data" and int fields get 0. Fields of other types are left as they are.
				subj = new Subject(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
				subj.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
				if (subj.SubjectGuid == null)
				{
					subj.SubjectGuid = Guid.NewGuid();
				}
				// insert default values
				foreach (var subjectRecord in subj.SubjectData)
				{
					if (subjectRecord.IsRequiredField)
					{
						// check it is a string field
						if (subjectRecord.FieldType == typeof(string))
						{
							subjectRecord.Value = "No Data";
						}
						// check it is an int field
						if (subjectRecord.FieldType == typeof(int))
						{
							subjectRecord.Value = 0;
						}
					}
				}
				subj.TicketCode = metaValue.ToUpper();
				subj.FlagForMerge = true;
				subj.DateModified = DateTime.Now;

				FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(subj);
				// save to recall an retain the merge flag !!!
				subj.Save();
				FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
			}
			// AssignImage navigates to the ticket and checks that the current subject matches. If
			// the new subject cannot be reached, it returns false and nothing is assigned.
			AssignImage(metaValue, filePath);
		}
		/// <summary>
		/// Only the first two colons are replaced (see the count in GetDateTakenFromImage). That
		/// turns the date part into dash form, so DateTime.Parse can read it, and the time part
		/// keeps its colons.
		/// </summary>
		static Regex r = new Regex(":"); //regex that matches disallowed text
		public DateTime GetDateTakenFromImage(string path)
		{
			// The image is opened without validating its data, so only the metadata is read.
			// GetPropertyItem throws if the property is missing, and DateTime.Parse throws if the
			// text cannot be parsed. Both exceptions reach the caller.
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			using (System.Drawing.Image myImage = System.Drawing.Image.FromStream(fs, false, false))  
			{
				PropertyItem propItem = myImage.GetPropertyItem(36867);
				string dateTaken = r.Replace(Encoding.UTF8.GetString(propItem.Value), "-", 2);
				return DateTime.Parse(dateTaken);
			}
		}
		#endregion
    }
}
