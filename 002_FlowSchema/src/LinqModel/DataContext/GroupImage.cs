/*
 * Maps a GroupImage database row for LINQ to SQL and adds the image handling around it. Every
 * column setter raises PropertyChanging and PropertyChanged, but only when the value really
 * changes. The file path is built from the project's image directory and the stored file name,
 * then cached. A lazily created Lib.FlowImage loaded from that path supplies thumbnail,
 * intermediate and processing bitmaps. These are built either inline with the stored crop applied,
 * or on a background worker whose result is cached and announced through PropertyChanged. Changing
 * the description renames the file on disk, and crop or path updates are pushed to every
 * SubjectImage sharing GroupImageGuid before SubmitChanges; FlowProjectDataContext must be set,
 * via the context constructor, InitializeNew or Initialize, before paths, images or related rows
 * are used.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
    using System.IO;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System.Data.Linq.SqlClient;
	using Flow.Lib.Helpers;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class GroupImage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Each column setter follows the same order: compare, call the partial Changing hook,
		/// raise PropertyChanging, store, raise PropertyChanged, then call the partial Changed
		/// hook. Assigning an equal value does none of this, so no notification fires. The identity
		/// value is produced by the database, and AutoSync.OnInsert copies it back into the entity
		/// after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupImageID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int GroupImageID
		{
			get
			{
				return this._GroupImageID;
			}
			set
			{
				if ((this._GroupImageID != value))
				{
					this.OnGroupImageIDChanging(value);
					this.SendPropertyChanging();
					this._GroupImageID = value;
					this.SendPropertyChanged("GroupImageID");
					this.OnGroupImageIDChanged();
				}
			}
		}
		
		/// <summary>
		/// This Guid, not the identity, is the key that GetSubjectImageList, Group and Clone use to
		/// find and copy related rows.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupImageGuid", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> GroupImageGuid
		{
			get
			{
				return this._GroupImageGuid;
			}
			set
			{
				if ((this._GroupImageGuid != value))
				{
					this.OnGroupImageGuidChanging(value);
					this.SendPropertyChanging();
					this._GroupImageGuid = value;
					this.SendPropertyChanged("GroupImageGuid");
					this.OnGroupImageGuidChanged();
				}
			}
		}
		
		/// <summary>
		/// Cast to Guid when ImagePath is built, so it must be set before the path is resolved; a
		/// null here makes that cast throw.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectGuid", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> FlowProjectGuid
		{
			get
			{
				return this._FlowProjectGuid;
			}
			set
			{
				if ((this._FlowProjectGuid != value))
				{
					this.OnFlowProjectGuidChanging(value);
					this.SendPropertyChanging();
					this._FlowProjectGuid = value;
					this.SendPropertyChanged("FlowProjectGuid");
					this.OnFlowProjectGuidChanged();
				}
			}
		}
		
		/// <summary>
		/// Holds only the file name, which ImagePath combines with the project image directory.
		/// GroupImage_PropertyChanged and IncrementFileName rewrite it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageFileName", DbType="NVarChar(256)")]
		public string ImageFileName
		{
			get
			{
				return this._ImageFileName;
			}
			set
			{
				if ((this._ImageFileName != value))
				{
					this.OnImageFileNameChanging(value);
					this.SendPropertyChanging();
					this._ImageFileName = value;
					this.SendPropertyChanged("ImageFileName");
					this.OnImageFileNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageOriginalFileName", DbType="NVarChar(256)")]
		public string ImageOriginalFileName
		{
			get
			{
				return this._ImageOriginalFileName;
			}
			set
			{
				if ((this._ImageOriginalFileName != value))
				{
					this.OnImageOriginalFileNameChanging(value);
					this.SendPropertyChanging();
					this._ImageOriginalFileName = value;
					this.SendPropertyChanged("ImageOriginalFileName");
					this.OnImageOriginalFileNameChanged();
				}
			}
		}
		
		/// <summary>
		/// The four crop columns are fractions of the image size, as AutoCrop shows: CropW = 1
		/// means full width. A null is treated as 0 when the values are passed to FlowImage.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropT", DbType="Float")]
		public System.Nullable<double> CropT
		{
			get
			{
				return this._CropT;
			}
			set
			{
				if ((this._CropT != value))
				{
					this.OnCropTChanging(value);
					this.SendPropertyChanging();
					this._CropT = value;
					this.SendPropertyChanged("CropT");
					this.OnCropTChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropL", DbType="Float")]
		public System.Nullable<double> CropL
		{
			get
			{
				return this._CropL;
			}
			set
			{
				if ((this._CropL != value))
				{
					this.OnCropLChanging(value);
					this.SendPropertyChanging();
					this._CropL = value;
					this.SendPropertyChanged("CropL");
					this.OnCropLChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropW", DbType="Float")]
		public System.Nullable<double> CropW
		{
			get
			{
				return this._CropW;
			}
			set
			{
				if ((this._CropW != value))
				{
					this.OnCropWChanging(value);
					this.SendPropertyChanging();
					this._CropW = value;
					this.SendPropertyChanged("CropW");
					this.OnCropWChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropH", DbType="Float")]
		public System.Nullable<double> CropH
		{
			get
			{
				return this._CropH;
			}
			set
			{
				if ((this._CropH != value))
				{
					this.OnCropHChanging(value);
					this.SendPropertyChanging();
					this._CropH = value;
					this.SendPropertyChanged("CropH");
					this.OnCropHChanged();
				}
			}
		}
		
		/// <summary>
		/// Overwritten from FlowImage.Orientation each time an image is produced. That write goes
		/// through the setter, so it raises change events only if the value differs.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Orientation", DbType="Int")]
		public System.Nullable<int> Orientation
		{
			get
			{
				return this._Orientation;
			}
			set
			{
				if ((this._Orientation != value))
				{
					this.OnOrientationChanging(value);
					this.SendPropertyChanging();
					this._Orientation = value;
					this.SendPropertyChanged("Orientation");
					this.OnOrientationChanged();
				}
			}
		}
		
		/// <summary>
		/// Stamped with the local current time by InitializeNew.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateAssigned", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateAssigned
		{
			get
			{
				return this._DateAssigned;
			}
			set
			{
				if ((this._DateAssigned != value))
				{
					this.OnDateAssignedChanging(value);
					this.SendPropertyChanging();
					this._DateAssigned = value;
					this.SendPropertyChanged("DateAssigned");
					this.OnDateAssignedChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupImageDesc", DbType="NVarChar(128)")]
		public string GroupImageDesc
		{
			get
			{
				return this._GroupImageDesc;
			}
			set
			{
				if ((this._GroupImageDesc != value))
				{
					this.OnGroupImageDescChanging(value);
					this.SendPropertyChanging();
					this._GroupImageDesc = value;
					this.SendPropertyChanged("GroupImageDesc");
					this.OnGroupImageDescChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SelectedFlag", DbType="NVarChar(256)")]
		public string SelectedFlag
		{
			get
			{
				return this._SelectedFlag;
			}
			set
			{
				if ((this._SelectedFlag != value))
				{
					this.OnSelectedFlagChanging(value);
					this.SendPropertyChanging();
					this._SelectedFlag = value;
					this.SendPropertyChanged("SelectedFlag");
					this.OnSelectedFlagChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AssignedTo", DbType="NVarChar(256)")]
		public string AssignedTo
		{
			get
			{
				return this._AssignedTo;
			}
			set
			{
				if ((this._AssignedTo != value))
				{
					this.OnAssignedToChanging(value);
					this.SendPropertyChanging();
					this._AssignedTo = value;
					this.SendPropertyChanged("AssignedTo");
					this.OnAssignedToChanged();
				}
			}
		}

        #region market Event Handler

        public event PropertyChangingEventHandler PropertyChanging;
        
        /// <summary>
        /// Sends the shared empty-name args, which tells listeners that any property may be about
        /// to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
		
		/// <summary>
		/// Allocates new args per call because each carries the specific property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region declaration

        private int _GroupImageID;
        
        private System.Nullable<System.Guid> _GroupImageGuid;
        
        private System.Nullable<System.Guid> _FlowProjectGuid;

        private string _ImageFileName;

        private string _ImageOriginalFileName;

        private System.Nullable<double> _CropT;

        private System.Nullable<double> _CropL;

        private System.Nullable<double> _CropW;

        private System.Nullable<double> _CropH;

        private System.Nullable<int> _Orientation;

        private System.Nullable<System.DateTime> _DateAssigned;

        private string _GroupImageDesc;

        private string _SelectedFlag;
        
        private string _AssignedTo;
        
        /// <summary>
        /// Gives access to the project tables and, through FlowMasterDataContext, to preferences
        /// and projects. It stays null after the parameterless constructor until Initialize or
        /// InitializeNew is called.
        /// </summary>
        private FlowProjectDataContext _flowProjectDataContext = null;

        private Lib.FlowImage _flowImage = null;

        /// <summary>
        /// Caches the resolved path. Setting ImageFileName does not clear it, so a rename must also
        /// assign ImagePath, as GroupImage_PropertyChanged does.
        /// </summary>
        private string _imagePath = null;

        /// <summary>
        /// These three hold bitmaps produced by background workers. A null means not yet produced,
        /// or dropped by ClearImage or RefreshImage, and makes the next read start a worker.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _updatedThumbnail = null;

        private System.Windows.Media.Imaging.BitmapImage _updatedIntermediateImage = null;

        private System.Windows.Media.Imaging.BitmapImage _updatedProcessingImage = null;

        #endregion

        #region Extensibility Method Definitions
        /// <summary>
        /// Partial methods with no implementation are removed by the compiler, so these hooks cost
        /// nothing unless another part of the class defines them.
        /// </summary>
        partial void OnLoaded();
        partial void OnCreated();
        partial void OnGroupImageIDChanging(int value);
        partial void OnGroupImageIDChanged();
        partial void OnGroupImageGuidChanging(System.Nullable<System.Guid> value);
        partial void OnGroupImageGuidChanged();
        partial void OnFlowProjectGuidChanging(System.Nullable<System.Guid> value);
        partial void OnFlowProjectGuidChanged();
        partial void OnImageFileNameChanging(string value);
        partial void OnImageFileNameChanged();
        partial void OnImageOriginalFileNameChanging(string value);
        partial void OnImageOriginalFileNameChanged();
        partial void OnCropTChanging(System.Nullable<double> value);
        partial void OnCropTChanged();
        partial void OnCropLChanging(System.Nullable<double> value);
        partial void OnCropLChanged();
        partial void OnCropWChanging(System.Nullable<double> value);
        partial void OnCropWChanged();
        partial void OnCropHChanging(System.Nullable<double> value);
        partial void OnCropHChanged();
        partial void OnOrientationChanging(System.Nullable<int> value);
        partial void OnOrientationChanged();
        partial void OnDateAssignedChanging(System.Nullable<System.DateTime> value);
        partial void OnDateAssignedChanged();
        partial void OnGroupImageDescChanging(string value);
        partial void OnGroupImageDescChanged();
        partial void OnSelectedFlagChanging(string value);
        partial void OnSelectedFlagChanged();
        partial void OnAssignedToChanging(string value);
        partial void OnAssignedToChanged();
        #endregion

        #region INotifyPropertyChanging Members

        /// <summary>
        /// A single shared instance with an empty name, reused for every PropertyChanging event.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        #endregion

        /// <summary>
        /// A plain setter: assigning a context here does not subscribe the rename handler, whereas
        /// Initialize does.
        /// </summary>
        public FlowProjectDataContext FlowProjectDataContext
        {
            get
            {
                return _flowProjectDataContext;
            }
            set
            {
                _flowProjectDataContext = value;
            }
        }

        /// <summary>
        /// Creates the FlowImage from ImagePath on first read, so a null set through the setter
        /// makes the next read build a fresh one. Read only after ImagePath can resolve.
        /// </summary>
        public Lib.FlowImage FlowImage
        {
            get
            {
                if (_flowImage == null)
                {
                    _flowImage = new Lib.FlowImage(this.ImagePath);
                }
                return _flowImage;
            }
            set
            {
                _flowImage = value;
            }
        }

        /// <summary>
        /// Only moves the FlowImage flag from false to true. Once a file has been seen, later reads
        /// return true without touching the disk again.
        /// </summary>
        public bool ImageFileExists
        {
            get
            {
                if (!FlowImage.ImageFileExists)
                {
                    if (System.IO.File.Exists(ImagePath))
                    {
                        FlowImage.ImageFileExists = true;
                    }
                }
                return FlowImage.ImageFileExists;
            }
        }

        /// <summary>
        /// Runs a new query against the context on every read and returns a fresh list of
        /// SubjectImages whose GroupImageGuid matches this one.
        /// </summary>
        public List<SubjectImage> GetSubjectImageList
        {
            get
            {
                return FlowProjectDataContext.SubjectImages.Where(si => si.GroupImageGuid == GroupImageGuid).ToList();
            }
        }

        /// <summary>
        /// For example, ImageFileName "team.jpg" gives "team.jpg :".
        /// </summary>
        public String ToolTip
        {
            get
            {
                return this.ImageFileName + " :";
            }
        }

        /// <summary>
        /// Returns null while the context is unset and nothing was assigned. Once computed, the
        /// value is reused until it is assigned again.
        /// </summary>
        public string ImagePath
        {
            get
            {
                if (_imagePath == null && FlowProjectDataContext != null)
                {
                    // The directory depends on the project Guid and on whether the project with
                    // that Guid in the master context has IsNetworkProject true. That lookup
                    // expects a matching project, because its result is dereferenced directly.
                    _imagePath = System.IO.Path.Combine(FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.GetFlowProjectImageDirPath((Guid)FlowProjectGuid, FlowProjectDataContext.FlowMasterDataContext.FlowProjects.FirstOrDefault(p => p.FlowProjectGuid == (Guid)FlowProjectGuid).IsNetworkProject == true), ImageFileName);
                }
                return _imagePath;
            }
            set { _imagePath = value; }
        }

        /// <summary>
        /// Reads the context unconditionally, so it must be set before binding. In background mode
        /// the first read returns null, and the real bitmap arrives later with a Thumbnail change
        /// event.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Thumbnail
        {
            get
            {
                // do asynchronous on background thread
                if (FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ProcessImagesInBackground)
                {
                    // Any read while the cache is still null starts a worker. Once GetThumbnail
                    // stores its result, reads return the cached bitmap without reloading.
                    if (_updatedThumbnail == null)
                    {
                        //background worker doesn't track subclass image 
                        Lib.FlowBackgroundWorkerManager.RunWorker(GetThumbnail, GetThumbnail_Completed);
                    }
                    return _updatedThumbnail;
                }

                // The synchronous path returns the whole image when ShowOriginalFile is on.
                // Otherwise it copies the stored crop into FlowImage first, so the cropped
                // thumbnail uses this row's values.
                System.Windows.Media.Imaging.BitmapImage thumbnail;
                if (FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
                {
                    thumbnail = FlowImage.Thumbnail;
                }
                else
                {
                    FlowImage.CropL = (CropL == null) ? 0 : (double)CropL;
                    FlowImage.CropT = (CropT == null) ? 0 : (double)CropT;
                    FlowImage.CropW = (CropW == null) ? 0 : (double)CropW;
                    FlowImage.CropH = (CropH == null) ? 0 : (double)CropH;
                    thumbnail = FlowImage.ThumbnailCropped;
                }
                // Copying orientation back is what keeps the Orientation column in step with the
                // loaded file.
                Orientation = FlowImage.Orientation;
                return thumbnail;
            }
        }

        /// <summary>
        /// The DoWork handler passed to RunWorker. It mirrors the synchronous branch of Thumbnail
        /// but stores its result in _updatedThumbnail instead of returning it. The initial new
        /// BitmapImage is always replaced by one of the two branches.
        /// </summary>
        public void GetThumbnail(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.Windows.Media.Imaging.BitmapImage thumbnail = new System.Windows.Media.Imaging.BitmapImage();
            if (FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
            {
                thumbnail = FlowImage.Thumbnail;
            }
            else
            {
                FlowImage.CropL = (CropL == null) ? 0 : (double)CropL;
                FlowImage.CropT = (CropT == null) ? 0 : (double)CropT;
                FlowImage.CropW = (CropW == null) ? 0 : (double)CropW;
                FlowImage.CropH = (CropH == null) ? 0 : (double)CropH;
                thumbnail = FlowImage.ThumbnailCropped;
            }
            Orientation = FlowImage.Orientation;
            _updatedThumbnail = thumbnail;
        }

        /// <summary>
        /// Raising Thumbnail makes bound views read the property again, and this time they get the
        /// cached bitmap.
        /// </summary>
        private void GetThumbnail_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
            }
        }

        /// <summary>
        /// Finds the first Group that has a GroupGroupImages link to this GroupImageGuid. Returns
        /// null when no link exists, and needs the context to be set.
        /// </summary>
        public Group Group //navigation (with code) to group (assume only one for now)
        {
            get
            {
                return FlowProjectDataContext.Groups.FirstOrDefault(g => FlowProjectDataContext.GroupGroupImages.Any(ggi => ggi.GroupGuid == g.GroupGuid && ggi.GroupImageGuid == this.GroupImageGuid));
            }
        }

        /// <summary>
        /// Works like Thumbnail, but it checks the context for null. With no context it skips
        /// background mode and the ShowOriginalFile test, and takes the cropped branch.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage IntermediateImage
        {
            get
            {
                // do asynchronous on background thread           
                if (FlowProjectDataContext != null && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ProcessImagesInBackground)
                {
                    if (_updatedIntermediateImage == null)
                    {
                        //background worker doesn't track subclass image 
                        Lib.FlowBackgroundWorkerManager.RunWorker(GetIntermediateImage, GetIntermediateImage_Completed);
                    }
                    return _updatedIntermediateImage;
                }

                System.Windows.Media.Imaging.BitmapImage intermediateImage;
                // A null context falls through to the else branch, so the crop values are still
                // applied.
                if (FlowProjectDataContext != null && FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
                {
                    intermediateImage = FlowImage.IntermediateImage;
                }
                else
                {
                    FlowImage.CropL = (CropL == null) ? 0 : (double)CropL;
                    FlowImage.CropT = (CropT == null) ? 0 : (double)CropT;
                    FlowImage.CropW = (CropW == null) ? 0 : (double)CropW;
                    FlowImage.CropH = (CropH == null) ? 0 : (double)CropH;
                    intermediateImage = FlowImage.IntermediateImageCropped;
                }
                Orientation = FlowImage.Orientation;
                return intermediateImage;
            }
        }

        /// <summary>
        /// The DoWork handler for IntermediateImage. Unlike the getter, it reads the context
        /// without a null check.
        /// </summary>
        public void GetIntermediateImage(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.Windows.Media.Imaging.BitmapImage intermediateImage = new System.Windows.Media.Imaging.BitmapImage();
            if (FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
            {
                intermediateImage = FlowImage.IntermediateImage;
            }
            else
            {
                FlowImage.CropL = (CropL == null) ? 0 : (double)CropL;
                FlowImage.CropT = (CropT == null) ? 0 : (double)CropT;
                FlowImage.CropW = (CropW == null) ? 0 : (double)CropW;
                FlowImage.CropH = (CropH == null) ? 0 : (double)CropH;
                intermediateImage = FlowImage.IntermediateImageCropped;
            }
            Orientation = FlowImage.Orientation;
            //do on completed
            _updatedIntermediateImage = intermediateImage;
        }
        private void GetIntermediateImage_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("IntermediateImage"));
            }
        }

        /// <summary>
        /// Synchronous helper used by AutoCrop. It points FlowImage at the current ImagePath before
        /// asking for the processing bitmap, so a path changed after FlowImage was created is
        /// honoured. It shares a name with the two-argument DoWork overload; RunWorker binds to
        /// that overload through its delegate signature.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetProcessingImage()
        {
            FlowImage.ImageFilename = ImagePath;
            System.Windows.Media.Imaging.BitmapImage ProcessingImage = FlowImage.GetProcessingImage();
            Orientation = FlowImage.Orientation;
            return ProcessingImage;
        }

        /// <summary>
        /// Works like Thumbnail, but no crop is applied on either path. The synchronous branch uses
        /// FlowImage.ProcessingImage, not the GetProcessingImage() method above.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ProcessingImage
        {
            get
            {
                // do asynchronous on background thread
                if (FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ProcessImagesInBackground)
                {
                    if (_updatedProcessingImage == null)
                    {
                        //background worker doesn't track subclass image 
                        Lib.FlowBackgroundWorkerManager.RunWorker(GetProcessingImage, GetProcessingImage_Completed);
                    }
                    return _updatedProcessingImage;
                }
                System.Windows.Media.Imaging.BitmapImage ProcessingImage = FlowImage.ProcessingImage;
                Orientation = FlowImage.Orientation;
                return ProcessingImage;
            }
        }

        /// <summary>
        /// The DoWork handler for ProcessingImage. The new BitmapImage is replaced at once by
        /// FlowImage.ProcessingImage.
        /// </summary>
        public void GetProcessingImage(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.Windows.Media.Imaging.BitmapImage ProcessingImage = new System.Windows.Media.Imaging.BitmapImage();
            ProcessingImage = FlowImage.ProcessingImage;
            Orientation = FlowImage.Orientation;
            //do on completed
            _updatedProcessingImage = ProcessingImage;
        }

        private void GetProcessingImage_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ProcessingImage"));
            }
        }

        /// <summary>
        /// Sets the crop to a centred band with the requested proportion. It recognises four exact
        /// strings, and any other string leaves the crop unchanged. The orientation-free forms set
        /// mv_h to 0, which forces the branch that keeps the full width. Example: "8x10" on an
        /// 800x1200 image gives scaleW = 800/0.8 = 1000, CropW = 1, CropH = 1000/1200 ≈ 0.833,
        /// CropL = 0 and CropT ≈ 0.083. Changes are committed right away.
        /// </summary>
        public void AutoCrop(string crop)
        {
            double w = GetProcessingImage().Width;
            double h = GetProcessingImage().Height;
            float mv_w = 1;
            float mv_h = 1;
            bool crop_exists = false;
            //proportion
            if (crop == "8x10 | 10x8") { mv_w = 0.8f; mv_h = 0.8f; crop_exists = true; }
            // Later tests do not override earlier ones, because each string matches at most one
            // test.
            if (crop == "8x10") { mv_w = 0.8f; mv_h = 0.0f; crop_exists = true; }
            if (crop == "5x7 | 7x5") { mv_w = mv_h = 5 / 7f; crop_exists = true; }
            if (crop == "5x7") { mv_w = 5 / 7f; mv_h = 0.0f; crop_exists = true; }
            if (crop_exists)
            {
                //normalize to other dimension
                double scaleW;
                // Portrait images, or any orientation-free request, keep full width and derive the
                // height fraction. Landscape requests with both factors set keep full height
                // instead.
                if (h > w || mv_h == 0.0f)
                {
                    scaleW = w / mv_w;
                    //yes, it does work with scale greater than h
                    CropW = 1f;
                    CropH = scaleW / h;
                    CropL = 0;
                    CropT = (1 - (double?)CropH) / 2;
                    FlowProjectDataContext.SubmitChanges();
                }
                else if (h < w || mv_w > 0.0f)
                {
                    // Example: "5x7 | 7x5" on a 1400x1000 image takes this branch. scaleH =
                    // 1000/(5/7) = 1400, so CropW = 1400/1400 = 1, CropH = 1 and CropL = 0.
                    double scaleH = h / mv_h;
                    CropW = scaleH / w;
                    CropH = 1;
                    CropL = (1 - (double?)CropW) / 2;
                    CropT = 0;
                    FlowProjectDataContext.SubmitChanges();
                }
            }
        }

        #region Utility Methodsbug 

        /// <summary>
        /// LINQ to SQL materialization and Clone use this constructor. It sets no context and
        /// attaches no rename handler, so Initialize must follow before those features are used.
        /// </summary>
        public GroupImage()
        {
            OnCreated();
        }

        /// <summary>
        /// Builds a brand-new row with a fresh Guid and timestamp, and turns on
        /// rename-on-description-change. OnCreated is not called on this path.
        /// </summary>
        public GroupImage(FlowProjectDataContext flowProjectDataContext)
        {
            InitializeNew(flowProjectDataContext);
            this.PropertyChanged += new PropertyChangedEventHandler(GroupImage_PropertyChanged);
        }

        /// <summary>
        /// For rows loaded from the database. Each call adds another subscription, so calling it
        /// twice runs the rename handler twice per change.
        /// </summary>
        public void Initialize(FlowProjectDataContext flowProjectDataContext)
        {
            _flowProjectDataContext = flowProjectDataContext;
            this.PropertyChanged += new PropertyChangedEventHandler(GroupImage_PropertyChanged);
        }

        /// <summary>
        /// Reacts only to GroupImageDesc. The ImageFileName and ImagePath assignments made here
        /// raise their own change events, but this handler ignores them, so it does not re-enter.
        /// </summary>
        void GroupImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GroupImageDesc")
            {
                // The new name keeps the old extension and folder. Only the base name is rebuilt
                // from the description.
                FileInfo oldImagePath = new FileInfo(ImagePath);
                string newImageFileName = ConvertToFileName(GroupImageDesc) + oldImagePath.Extension;
                string newImagePath = System.IO.Path.Combine(oldImagePath.DirectoryName, newImageFileName);
                //if there is only one image type or questings, only one image should have that name
                int num = 1;
                // Collisions get a three-digit suffix, for example "Team_A.jpg" then
                // "Team_A001.jpg", "Team_A002.jpg", and so on. The loop stops after suffix 300,
                // and the move is then tried with the last candidate.
                while (System.IO.File.Exists(newImagePath))
                {
                    newImageFileName = ConvertToFileName(GroupImageDesc) + (num++).ToString("000") + oldImagePath.Extension;
                    newImagePath = System.IO.Path.Combine(oldImagePath.DirectoryName, newImageFileName);
                    if (num > 300)
                    {
                        break;
                    }
                }

                // The stored name and path change only when the move succeeded and the target now
                // exists. A failed move leaves the row pointing at the old file.
                try
                {
                    System.IO.File.Move(ImagePath, newImagePath);
                    if (System.IO.File.Exists(newImagePath))
                    {
                        ImageFileName = newImageFileName;
                        ImagePath = newImagePath;
                    }
                }
                catch (System.Exception)
                {
                    // Waits one second before a single retry. A second failure is swallowed, and
                    // the subject images below are still updated with whatever path is current.
                    System.Threading.Thread.Sleep(1000);
                    //try again
                    try
                    {
                        System.IO.File.Move(ImagePath, newImagePath);
                        if (System.IO.File.Exists(newImagePath))
                        {
                            ImageFileName = newImageFileName;
                            ImagePath = newImagePath;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                // Every SubjectImage sharing this Guid copies the path and name, reloads its image
                // and flags its Subject for merge. The single SubmitChanges below then writes all
                // of this together.
                foreach (SubjectImage subjectImage in GetSubjectImageList)
                {
                    subjectImage.ImagePath = ImagePath;
                    subjectImage.ImageFileName = ImageFileName;
                    subjectImage.RefreshImage();
                    subjectImage.Subject.FlagForMerge = true;
                }
                FlowProjectDataContext.SubmitChanges();
            }
        }

        /// <summary>
        /// Example: "Team A - 2nd" becomes "Team_A___2nd" after the two replacements, since no
        /// other characters are removed. A description made only of stripped characters, such as
        /// "???", becomes "GroupPhoto". The result is limited by ExtensionUtility.Left to 26.
        /// </summary>
        private string ConvertToFileName(string startingName)
        {
            string newString = startingName.Replace(" ", "_");
            newString = newString.Replace("-", "_");
            newString = System.Text.RegularExpressions.Regex.Replace(
                newString,
                "[^A-Za-z0-9_]",
                ""
                );
            if (newString.Length == 0)
            {
                newString = "GroupPhoto";
            }
            return Flow.Lib.Helpers.ExtensionUtility.Left(newString, 26);
        }

        /// <summary>
        /// Returns this so a caller can chain the call. It does not attach the rename handler,
        /// unlike the constructor that calls it.
        /// </summary>
        internal GroupImage InitializeNew(FlowProjectDataContext flowProjectDataContext)
        {
            _flowProjectDataContext = flowProjectDataContext;
            DateAssigned = System.DateTime.Now;
            GroupImageGuid = System.Guid.NewGuid();
            return this;
        }

        /// <summary>
        /// Clears the current FlowImage, then drops it. RefreshImage then reads FlowImage, whose
        /// getter builds a new instance from ImagePath.
        /// </summary>
        public void DisposeImages()
        {
            if (FlowImage != null)
            {
                FlowImage.Clear();
            }
            FlowImage = null;
            RefreshImage();
        }

        /// <summary>
        /// Empties all three background caches and clears the FlowImage. It then raises the three
        /// image properties, so bound views read them again and, in background mode, start new
        /// workers.
        /// </summary>
        public void ClearImage()
        {
            _updatedThumbnail = null;
            _updatedIntermediateImage = null;
            _updatedProcessingImage = null;
            FlowImage.Clear();
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ProcessingImage"));
                PropertyChanged(this, new PropertyChangedEventArgs("IntermediateImage"));
                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
            }
        }

        /// <summary>
        /// Like ClearImage, but it calls FlowImage.Refresh instead of Clear. It also announces the
        /// two cropped names so bindings on those are refreshed too.
        /// </summary>
        public void RefreshImage()
        {
            _updatedThumbnail = null;
            _updatedIntermediateImage = null;
            _updatedProcessingImage = null;
            FlowImage.Refresh();
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ProcessingImage"));
                PropertyChanged(this, new PropertyChangedEventArgs("IntermediateImage"));
                PropertyChanged(this, new PropertyChangedEventArgs("Thumbnail"));
                PropertyChanged(this, new PropertyChangedEventArgs("IntermediateImageCropped"));
                PropertyChanged(this, new PropertyChangedEventArgs("ThumbnailCropped"));
            }
        }

        /// <summary>
        /// Reads a leading two-digit counter followed by an underscore from the root that
        /// GetFileNameRoot returns, and adds one; without one it starts at 1. The padded counter
        /// and an underscore are then put in front of the full existing name, so an existing prefix
        /// such as "07_" stays and the counter 8 goes in front of it.
        /// </summary>
        internal void IncrementFileName()
        {
            string thumbFileNameRoot = ImageFileName.GetFileNameRoot();
            System.Text.RegularExpressions.Regex incrimentedRegexBug = new System.Text.RegularExpressions.Regex(@"^\d{2}_");
            int counterBug = 1;
            if (incrimentedRegexBug.IsMatch(thumbFileNameRoot))
            {
                counterBug = int.Parse(thumbFileNameRoot.Left (2));
                counterBug++;
            }
            ImageFileName = counterBug.ZeroPad(2) + "_" + ImageFileName;
        }

        /// <summary>
        /// Empty handler: attaching it to either event has no effect.
        /// </summary>
        public void SubjectImageType_ExclusiveImageTypeAssign(object sender, EventHandler<EventArgs<SubjectImageType>> e)
        {
        }

        public void SubjectImageType_MaxUsesImageTypeAssign(object sender, EventHandler<EventArgs<SubjectImageType>> e)
        {
        }

        #endregion

        /// <summary>
        /// Copies every column except the database-generated GroupImageID, keeping the same
        /// GroupImageGuid. No context or cached image is copied, and the parameterless constructor
        /// attaches no rename handler.
        /// </summary>
        internal GroupImage Clone()
        {
            return new GroupImage {
                GroupImageGuid = this.GroupImageGuid,
                FlowProjectGuid = this.FlowProjectGuid,
                ImageFileName = this.ImageFileName,
                ImageOriginalFileName = this.ImageOriginalFileName,
                CropT = this.CropT,
                CropL = this.CropL,
                CropW = this.CropW,
                CropH = this.CropH,
                Orientation = this.Orientation,
                DateAssigned = this.DateAssigned,
                GroupImageDesc = this.GroupImageDesc,
                SelectedFlag = this.SelectedFlag,
                AssignedTo = this.AssignedTo
            };
        }

        /// <summary>
        /// The parameters are ordered T, W, H, L, not the column order. This object's own cached
        /// bitmaps are not cleared here.
        /// </summary>
        public void UpdateGroupImageCrop(double T, double W, double H, double L)
        {
            CropT = T;
            CropW = W;
            CropH = H;
            CropL = L;
            // Each SubjectImage sharing this Guid gets the same crop, drops its images and flags
            // its Subject for merge, and everything is committed in the single SubmitChanges that
            // follows.
            foreach (SubjectImage subjectImage in GetSubjectImageList)
            {
                subjectImage.CropH = H;
                subjectImage.CropL = L;
                subjectImage.CropT = T;
                subjectImage.CropW = W;
                subjectImage.ClearImage();
                subjectImage.Subject.FlagForMerge = true;
            }
            FlowProjectDataContext.SubmitChanges();
        }
    }
}
