/*
 * Maps one subject image row for LINQ to SQL and derives from it the file paths, preview bitmaps
 * and rendered output. Column setters raise change notifications and call On...Changed hooks that
 * stamp DateModified, clamp crop values and mark the image and its subject for merge or resend.
 * Setting IsPrimary also rewires order product nodes and submits. File paths are resolved lazily
 * through the owning Subject's FlowProjectDataContext and feed a lazily built FlowImage, which
 * yields thumbnail, intermediate and processing bitmaps inline or through
 * FlowBackgroundWorkerManager. Green-screen composites are rendered into GreenScreenCache under
 * one static lock, and RenderTempImage writes an exported copy with rotation, levels, crop and
 * background applied. Most members expect Subject and its data context to be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using Flow.GreenScreen;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Renderer;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using Flow.Lib.Persister;
using Flow.Lib.ImageUtils;
using System.Threading;
using System.Windows.Media;
using System.Drawing;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.Codecs;
using System.Text.RegularExpressions;
using System.Windows;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using NLog;
using System.Runtime.ExceptionServices;
using System.Security;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Mapped entity that raises PropertyChanging before and PropertyChanged after each column
	/// write, so a DataContext tracking it can record the original value before the field changes.
	/// </summary>
	[Table]
	public class SubjectImage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name, built in the static constructor;
		/// SendPropertyChanging passes it, so changing listeners are not told which property is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs;

		private int _SubjectImageID;

		private int _SubjectID;

		private Guid? _SubjectImageGuid;

		private Guid _FlowProjectGuid;

		private string _ImageFileName;

		private string _ImageOriginalFileName;

		private double _Red;

		private double _Green;

		private double _Blue;

		private double _Sharpen;

		private double _Density;

		private double _Contrast;

		private double _CropT;

		private double _CropL;

		private double _CropW;

		private double _CropH;

		private int _Orientation;

		private DateTime? _DateAssigned;

		private bool _IsPrimary;

		private string _GreenScreenSettings;

		private string _GreenScreenBackground;

		private Guid? _GroupImageGuid;

		private bool _ExistsInOnlineGallery;

		private DateTime? _DateModified;

		private string _SourceComputer;

		private bool? _ImageFlagged;

		private string _RemoteImageServiceStatus;

		private bool _RemoteImageService;

		private int _RotationAngle;

		private string _SydevexSubjectImageID;

		private bool _ReSydevex;

		private int _SortOrder;

		private EntitySet<OrderImageOption> _OrderImageOptions;

		private EntitySet<OrderProductImage> _OrderProductImages;

		private EntitySet<OrderProductNode> _OrderProductNodes;

		private EntitySet<SubjectImageType> _SubjectImageTypes;

		private EntityRef<Subject> _Subject;

		/// <summary>
		/// Set only by the SubjectImage(Subject) constructor and kept apart from the _Subject
		/// association, so it does not change SubjectID or the subject's SubjectImages collection;
		/// ImagePathFullRes uses it as a fallback when Subject is null.
		/// </summary>
		private Subject _subject;

		private GroupImage _groupImage;

		private FlowImage _flowImage;

		/// <summary>
		/// Cached result of ImagePath; the getter may overwrite it with the path inside the
		/// thumbnails subfolder, so it is not guaranteed to point at the full-resolution file.
		/// </summary>
		private string _imagePath;

		/// <summary>
		/// Cached full-resolution path, built only when ImagePath has been redirected into a
		/// thumbnails folder.
		/// </summary>
		private string _imagePathFullRes;

		/// <summary>
		/// Each bitmap kind (thumbnail, intermediate, processing) has three fields: an in-progress
		/// flag that keeps a second background worker from starting, a force flag that sends one
		/// read down the background path, and the last result.
		/// </summary>
		private bool thumbnailUpdateInProgress;

		private bool forceThumbnailBackground;

		private BitmapImage _updatedThumbnail;

		private bool intermediateUpdateInProgress;

		private bool forceIntermediateBackground;

		private BitmapImage _updatedIntermediateImage;

		private bool ProcessingImageUpdateInProgress;

		private bool forceProcessingImageBackground;

		private BitmapImage _updatedProcessingImage;

		/// <summary>
		/// Built once by SetSubjectImageTypeList; stays as built until the object is discarded,
		/// including the empty list left after a failed build.
		/// </summary>
		private FlowObservableCollection<SubjectImageType> _subjectImageTypeList;

		/// <summary>
		/// Not a mapped column; held only in memory for the UI, which also reads IsVisible.
		/// </summary>
		private bool _isSuppressed;

		private static Logger logger;

		/// <summary>
		/// Static, so green-screen cache checks, renders and cache stores are serialized across
		/// every SubjectImage instance, not just within one.
		/// </summary>
		private static readonly object _renderGreenScreenLock;

		/// <summary>
		/// Lazily filtered view of OrderImageOptions; AddCatalogOption and RemoveCatalogOption
		/// reset it to null so the next read rebuilds it.
		/// </summary>
		private FlowObservableCollection<OrderImageOption> _orderImageOptionList;

		private Guid _subjectGuid;

		/// <summary>
		/// Display position only; starts at 1 and is not persisted.
		/// </summary>
		private int listIndex = 1;

		/// <summary>
		/// Initialized with an empty delegate so OnIsPrimaryChanging can invoke it without a null
		/// check; OnLoaded adds the Subject's handler.
		/// </summary>
		internal event EventHandler<EventArgs<SubjectImage>> PrimaryImageAssign = delegate
		{
		};

		/// <summary>
		/// Load-time fix-ups: a missing or empty guid is replaced, and a missing DateAssigned is
		/// backfilled from the image file's creation time. Both go through the setters, so they
		/// raise change notifications and DateAssigned also stamps DateModified. Subject must
		/// already be set, because the last step subscribes its handler.
		/// </summary>
		private void OnLoaded()
		{
			if (!SubjectImageGuid.HasValue || SubjectImageGuid == Guid.Empty)
			{
				SubjectImageGuid = Guid.NewGuid();
			}
			// ImageFileExists resolves ImagePath, which may redirect to the thumbnail copy, so the
			// creation time read here can come from that file.
			if (!DateAssigned.HasValue && ImageFileExists)
			{
				DateAssigned = new FileInfo(ImagePath).CreationTime;
			}
			PrimaryImageAssign += Subject.SubjectImage_PrimaryImageAssign;
		}

		private void OnCreated()
		{
		}

		/// <summary>
		/// When the working file becomes a PNG while the original name still ends in .jpg, the
		/// original name's extension is rewritten too. For example, ImageFileName "IMG_01.png" with
		/// original "IMG_01.JPG" turns the original into "IMG_01.png". That assignment runs the
		/// original-name hook, which stamps DateModified again.
		/// </summary>
		private void OnImageFileNameChanged()
		{
			DateModified = DateTime.Now;
			if (ImageFileName.ToLower().EndsWith(".png") && ImageOriginalFileName != null && ImageOriginalFileName.ToLower().EndsWith(".jpg"))
			{
				ImageOriginalFileName = _ImageOriginalFileName.Replace(".jpg", ".png").Replace(".JPG", ".png");
			}
		}

		private void OnImageOriginalFileNameChanged()
		{
			DateModified = DateTime.Now;
		}

		private void OnCropTChanged()
		{
			// A negative or NaN value is reset to 0. The reset runs this handler again once, and
			// the second run stops at 0. Any crop change marks the subject for merge and, once
			// sent to SYDEVEX, marks the image for resend.
			if ((CropT < 0.0) | double.IsNaN(CropT))
			{
				CropT = 0.0;
			}
			DateModified = DateTime.Now;
			if (Subject != null)
			{
				Subject.FlagForMerge = true;
				Subject.DateModified = DateTime.Now;
			}
			if (!string.IsNullOrEmpty(SydevexSubjectImageID))
			{
				ReSydevex = true;
			}
		}

		/// <summary>
		/// Same clamping, timestamp, merge and resend rules as OnCropTChanged, applied to the left
		/// edge.
		/// </summary>
		private void OnCropLChanged()
		{
			if ((CropL < 0.0) | double.IsNaN(CropL))
			{
				CropL = 0.0;
			}
			DateModified = DateTime.Now;
			if (Subject != null)
			{
				Subject.FlagForMerge = true;
				Subject.DateModified = DateTime.Now;
			}
			if (!string.IsNullOrEmpty(SydevexSubjectImageID))
			{
				ReSydevex = true;
			}
		}

		private void OnCropWChanged()
		{
			if ((CropW < 0.0) | double.IsNaN(CropW))
			{
				CropW = 0.0;
			}
			DateModified = DateTime.Now;
			if (Subject != null)
			{
				Subject.FlagForMerge = true;
				Subject.DateModified = DateTime.Now;
			}
			if (!string.IsNullOrEmpty(SydevexSubjectImageID))
			{
				ReSydevex = true;
			}
		}

		private void OnCropHChanged()
		{
			if ((CropH < 0.0) | double.IsNaN(CropH))
			{
				CropH = 0.0;
			}
			DateModified = DateTime.Now;
			if (Subject != null)
			{
				Subject.FlagForMerge = true;
				Subject.DateModified = DateTime.Now;
			}
			if (!string.IsNullOrEmpty(SydevexSubjectImageID))
			{
				ReSydevex = true;
			}
		}

		private void OnOrientationChanged()
		{
			DateModified = DateTime.Now;
		}

		private void OnDateAssignedChanged()
		{
			DateModified = DateTime.Now;
		}

		/// <summary>
		/// Runs from the IsPrimary setter before the field changes, and only when the image is
		/// becoming primary. It notifies the subject, flags this image and the subject for resend
		/// when they already carry SYDEVEX ids, then rewires order product nodes in two passes and
		/// submits after each. Subject must be non-null here.
		/// </summary>
		private void OnIsPrimaryChanging(bool value)
		{
			if (!value)
			{
				return;
			}
			PrimaryImageAssign(this, new EventArgs<SubjectImage>(this));
			if (!string.IsNullOrEmpty(SydevexSubjectImageID))
			{
				ReSydevex = true;
			}
			if (!string.IsNullOrEmpty(Subject.SydevexSubjectID))
			{
				Subject.ReSydevex = true;
			}
			// First pass, taken only when the AlwaysAssignPackageToPrimary preference is on: in
			// packages that have no LabOrderDate yet, every node that already shows an image is
			// switched to this one. Packages already sent to the lab keep their images.
			if (FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.AlwaysAssignPackageToPrimary && Subject.SubjectOrder != null && Subject.SubjectOrder.OrderPackages != null && Subject.SubjectOrder.OrderPackages.Count > 0)
			{
				foreach (OrderPackage item in Subject.SubjectOrder.OrderPackages.Where((OrderPackage op) => !op.LabOrderDate.HasValue))
				{
					foreach (OrderProduct orderProduct in item.OrderProducts)
					{
						foreach (OrderProductNode orderProductNode in orderProduct.OrderProductNodes)
						{
							if (orderProductNode.SubjectImage != null)
							{
								orderProductNode.SubjectImage = this;
							}
						}
					}
					// UpdateFirstImage is called after the nodes of each package are changed, so
					// the package's first image reflects the new assignment.
					item.UpdateFirstImage();
				}
				FlowProjectDataContext.SubmitChanges();
			}
			// Second pass, regardless of the preference: in every package, including ones sent to
			// the lab, only nodes with no image get this one, so images chosen elsewhere stay.
			if (Subject.SubjectOrder == null || Subject.SubjectOrder.OrderPackages == null || Subject.SubjectOrder.OrderPackages.Count <= 0)
			{
				return;
			}
			foreach (OrderPackage orderPackage in Subject.SubjectOrder.OrderPackages)
			{
				foreach (OrderProduct orderProduct2 in orderPackage.OrderProducts)
				{
					foreach (OrderProductNode orderProductNode2 in orderProduct2.OrderProductNodes)
					{
						if (orderProductNode2.SubjectImage == null)
						{
							orderProductNode2.SubjectImage = this;
						}
					}
				}
				orderPackage.UpdateFirstImage();
			}
			FlowProjectDataContext.SubmitChanges();
		}

		/// <summary>
		/// SubmitChanges is called only when the image became primary, so promotions are saved at
		/// once while demotions wait for a later submit. IsNotPrimary is computed and has no
		/// setter, so its change is raised here.
		/// </summary>
		private void OnIsPrimaryChanged()
		{
			DateModified = DateTime.Now;
			if (Subject.FlowProjectDataContext != null && IsPrimary)
			{
				Subject.FlowProjectDataContext.SubmitChanges();
			}
			SendPropertyChanged("IsNotPrimary");
		}

		private void OnGreenScreenSettingsChanged()
		{
			DateModified = DateTime.Now;
		}

		private void OnGreenScreenBackgroundChanged()
		{
			DateModified = DateTime.Now;
		}

		private void OnGroupImageGuidChanged()
		{
			DateModified = DateTime.Now;
		}

		private void OnExistsInOnlineGalleryChanged()
		{
			DateModified = DateTime.Now;
		}

		/// <summary>
		/// Each EntitySet gets attach and detach callbacks, so adding a child to one of these
		/// collections sets the child's SubjectImage to this instance and removing it clears that
		/// reference.
		/// </summary>
		public SubjectImage()
		{
			_OrderImageOptions = new EntitySet<OrderImageOption>(attach_OrderImageOptions, detach_OrderImageOptions);
			_OrderProductImages = new EntitySet<OrderProductImage>(attach_OrderProductImages, detach_OrderProductImages);
			_OrderProductNodes = new EntitySet<OrderProductNode>(attach_OrderProductNodes, detach_OrderProductNodes);
			_SubjectImageTypes = new EntitySet<SubjectImageType>(attach_SubjectImageTypes, detach_SubjectImageTypes);
			_Subject = default(EntityRef<Subject>);
			OnCreated();
		}

		/// <summary>
		/// Identity key generated by the database; AutoSync.OnInsert copies the generated value
		/// back into this field after an insert, so it stays 0 on a new, unsubmitted image.
		/// </summary>
		[Column(Storage = "_SubjectImageID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int SubjectImageID
		{
			get
			{
				return _SubjectImageID;
			}
			set
			{
				if (_SubjectImageID != value)
				{
					SendPropertyChanging();
					_SubjectImageID = value;
					SendPropertyChanged("SubjectImageID");
				}
			}
		}

		/// <summary>
		/// Once the Subject association is loaded or assigned, changing the raw key throws
		/// ForeignKeyReferenceAlreadyHasValueException; move an image to another subject through
		/// the Subject property.
		/// </summary>
		[Column(Storage = "_SubjectID", DbType = "Int NOT NULL")]
		public int SubjectID
		{
			get
			{
				return _SubjectID;
			}
			set
			{
				if (_SubjectID != value)
				{
					if (_Subject.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SubjectID = value;
					SendPropertyChanged("SubjectID");
				}
			}
		}

		[Column(Storage = "_SubjectImageGuid", DbType = "UniqueIdentifier")]
		public Guid? SubjectImageGuid
		{
			get
			{
				return _SubjectImageGuid;
			}
			set
			{
				if (_SubjectImageGuid != value)
				{
					SendPropertyChanging();
					_SubjectImageGuid = value;
					SendPropertyChanged("SubjectImageGuid");
				}
			}
		}

		[Column(Storage = "_FlowProjectGuid", DbType = "UniqueIdentifier NOT NULL")]
		public Guid FlowProjectGuid
		{
			get
			{
				return _FlowProjectGuid;
			}
			set
			{
				if (_FlowProjectGuid != value)
				{
					SendPropertyChanging();
					_FlowProjectGuid = value;
					SendPropertyChanged("FlowProjectGuid");
				}
			}
		}

		/// <summary>
		/// The hook runs after PropertyChanged, so listeners first see the new name and then, for a
		/// .png name, a second change to ImageOriginalFileName.
		/// </summary>
		[Column(Storage = "_ImageFileName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
		public string ImageFileName
		{
			get
			{
				return _ImageFileName;
			}
			set
			{
				if (_ImageFileName != value)
				{
					SendPropertyChanging();
					_ImageFileName = value;
					SendPropertyChanged("ImageFileName");
					OnImageFileNameChanged();
				}
			}
		}

		[Column(Storage = "_ImageOriginalFileName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
		public string ImageOriginalFileName
		{
			get
			{
				return _ImageOriginalFileName;
			}
			set
			{
				if (_ImageOriginalFileName != value)
				{
					SendPropertyChanging();
					_ImageOriginalFileName = value;
					SendPropertyChanged("ImageOriginalFileName");
					OnImageOriginalFileNameChanged();
				}
			}
		}

		/// <summary>
		/// Red, Green and Blue are per-channel offsets: RenderGS adds them to each pixel byte with
		/// clamping to 0..255, and RenderTempImage passes them to ImageLoader.AdjustLevels when any
		/// is non-zero.
		/// </summary>
		[Column(Storage = "_Red", DbType = "Float NOT NULL")]
		public double Red
		{
			get
			{
				return _Red;
			}
			set
			{
				if (_Red != value)
				{
					SendPropertyChanging();
					_Red = value;
					SendPropertyChanged("Red");
				}
			}
		}

		[Column(Storage = "_Green", DbType = "Float NOT NULL")]
		public double Green
		{
			get
			{
				return _Green;
			}
			set
			{
				if (_Green != value)
				{
					SendPropertyChanging();
					_Green = value;
					SendPropertyChanged("Green");
				}
			}
		}

		[Column(Storage = "_Blue", DbType = "Float NOT NULL")]
		public double Blue
		{
			get
			{
				return _Blue;
			}
			set
			{
				if (_Blue != value)
				{
					SendPropertyChanging();
					_Blue = value;
					SendPropertyChanged("Blue");
				}
			}
		}

		/// <summary>
		/// Sharpen, Density and Contrast feed the export transforms in RenderTempImage: Sharpen is
		/// truncated to an int strength, Density becomes a negated brightness scaled by 0.01 and
		/// Contrast a contrast factor scaled by 0.01.
		/// </summary>
		[Column(Storage = "_Sharpen", DbType = "Float NOT NULL")]
		public double Sharpen
		{
			get
			{
				return _Sharpen;
			}
			set
			{
				if (_Sharpen != value)
				{
					SendPropertyChanging();
					_Sharpen = value;
					SendPropertyChanged("Sharpen");
				}
			}
		}

		[Column(Storage = "_Density", DbType = "Float NOT NULL")]
		public double Density
		{
			get
			{
				return _Density;
			}
			set
			{
				if (_Density != value)
				{
					SendPropertyChanging();
					_Density = value;
					SendPropertyChanged("Density");
				}
			}
		}

		[Column(Storage = "_Contrast", DbType = "Float NOT NULL")]
		public double Contrast
		{
			get
			{
				return _Contrast;
			}
			set
			{
				if (_Contrast != value)
				{
					SendPropertyChanging();
					_Contrast = value;
					SendPropertyChanged("Contrast");
				}
			}
		}

		/// <summary>
		/// The four crop values are fractions of the image size; RenderTempImage multiplies them by
		/// the bitmap width and height. With CropL 0.1, CropT 0.2, CropW 0.8 and CropH 0.5 on a
		/// 2000x3000 image the rectangle is (200, 600, 1600, 1500).
		/// </summary>
		[Column(Storage = "_CropT", DbType = "Float NOT NULL")]
		public double CropT
		{
			get
			{
				return _CropT;
			}
			set
			{
				if (_CropT != value)
				{
					SendPropertyChanging();
					_CropT = value;
					SendPropertyChanged("CropT");
					OnCropTChanged();
				}
			}
		}

		[Column(Storage = "_CropL", DbType = "Float NOT NULL")]
		public double CropL
		{
			get
			{
				return _CropL;
			}
			set
			{
				if (_CropL != value)
				{
					SendPropertyChanging();
					_CropL = value;
					SendPropertyChanged("CropL");
					OnCropLChanged();
				}
			}
		}

		[Column(Storage = "_CropW", DbType = "Float NOT NULL")]
		public double CropW
		{
			get
			{
				return _CropW;
			}
			set
			{
				if (_CropW != value)
				{
					SendPropertyChanging();
					_CropW = value;
					SendPropertyChanged("CropW");
					OnCropWChanged();
				}
			}
		}

		[Column(Storage = "_CropH", DbType = "Float NOT NULL")]
		public double CropH
		{
			get
			{
				return _CropH;
			}
			set
			{
				if (_CropH != value)
				{
					SendPropertyChanging();
					_CropH = value;
					SendPropertyChanged("CropH");
					OnCropHChanged();
				}
			}
		}

		/// <summary>
		/// Degrees of rotation for display and export; RenderTempImage acts on 90, 180 and 270 and
		/// ignores other values. The bitmap getters overwrite it from FlowImage.Orientation on each
		/// load, which also stamps DateModified when the value differs.
		/// </summary>
		[Column(Storage = "_Orientation", DbType = "Int NOT NULL")]
		public int Orientation
		{
			get
			{
				return _Orientation;
			}
			set
			{
				if (_Orientation != value)
				{
					SendPropertyChanging();
					_Orientation = value;
					SendPropertyChanged("Orientation");
					OnOrientationChanged();
				}
			}
		}

		[Column(Storage = "_DateAssigned", DbType = "DateTime")]
		public DateTime? DateAssigned
		{
			get
			{
				return _DateAssigned;
			}
			set
			{
				if (_DateAssigned != value)
				{
					SendPropertyChanging();
					_DateAssigned = value;
					SendPropertyChanged("DateAssigned");
					OnDateAssignedChanged();
				}
			}
		}

		/// <summary>
		/// OnIsPrimaryChanging runs before SendPropertyChanging and before the field is written, so
		/// the subject's handler and the SubmitChanges calls inside it still see IsPrimary as false
		/// for this image.
		/// </summary>
		[Column(Storage = "_IsPrimary", DbType = "Bit NOT NULL")]
		public bool IsPrimary
		{
			get
			{
				return _IsPrimary;
			}
			set
			{
				if (_IsPrimary != value)
				{
					OnIsPrimaryChanging(value);
					SendPropertyChanging();
					_IsPrimary = value;
					SendPropertyChanged("IsPrimary");
					OnIsPrimaryChanged();
				}
			}
		}

		/// <summary>
		/// Holds the serialized green-screen selection; SelectionConfiguration.FromXmlStr parses it
		/// for dropout rendering, and a non-empty value makes IsGreenscreen true. UpdateCheck.Never
		/// leaves this NText column out of LINQ to SQL's optimistic concurrency check.
		/// </summary>
		[Column(Storage = "_GreenScreenSettings", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
		public string GreenScreenSettings
		{
			get
			{
				return _GreenScreenSettings;
			}
			set
			{
				if (_GreenScreenSettings != value)
				{
					SendPropertyChanging();
					_GreenScreenSettings = value;
					SendPropertyChanged("GreenScreenSettings");
					OnGreenScreenSettingsChanged();
				}
			}
		}

		/// <summary>
		/// Full path of the stored background; GetRenderedGreenScreenImagePath and GetDp2FileName
		/// use it as one step in their background search.
		/// </summary>
		[Column(Storage = "_GreenScreenBackground", DbType = "NVarChar(256)")]
		public string GreenScreenBackground
		{
			get
			{
				return _GreenScreenBackground;
			}
			set
			{
				if (_GreenScreenBackground != value)
				{
					SendPropertyChanging();
					_GreenScreenBackground = value;
					SendPropertyChanged("GreenScreenBackground");
					OnGreenScreenBackgroundChanged();
				}
			}
		}

		/// <summary>
		/// Any value, even Guid.Empty, makes IsGroupImage true and sends GroupImage to look the
		/// group image up.
		/// </summary>
		[Column(Storage = "_GroupImageGuid", DbType = "UniqueIdentifier")]
		public Guid? GroupImageGuid
		{
			get
			{
				return _GroupImageGuid;
			}
			set
			{
				if (_GroupImageGuid != value)
				{
					SendPropertyChanging();
					_GroupImageGuid = value;
					SendPropertyChanged("GroupImageGuid");
					OnGroupImageGuidChanged();
				}
			}
		}

		[Column(Storage = "_ExistsInOnlineGallery", DbType = "Bit NOT NULL")]
		public bool ExistsInOnlineGallery
		{
			get
			{
				return _ExistsInOnlineGallery;
			}
			set
			{
				if (_ExistsInOnlineGallery != value)
				{
					SendPropertyChanging();
					_ExistsInOnlineGallery = value;
					SendPropertyChanged("ExistsInOnlineGallery");
					OnExistsInOnlineGalleryChanged();
				}
			}
		}

		[Column(Storage = "_DateModified", DbType = "DateTime")]
		public DateTime? DateModified
		{
			get
			{
				return _DateModified;
			}
			set
			{
				if (_DateModified != value)
				{
					SendPropertyChanging();
					_DateModified = value;
					SendPropertyChanged("DateModified");
				}
			}
		}

		[Column(Storage = "_SourceComputer", DbType = "NVarChar(256)")]
		public string SourceComputer
		{
			get
			{
				return _SourceComputer;
			}
			set
			{
				if (_SourceComputer != value)
				{
					SendPropertyChanging();
					_SourceComputer = value;
					SendPropertyChanged("SourceComputer");
				}
			}
		}

		[Column(Storage = "_ImageFlagged", DbType = "Bit")]
		public bool? ImageFlagged
		{
			get
			{
				return _ImageFlagged;
			}
			set
			{
				if (_ImageFlagged != value)
				{
					SendPropertyChanging();
					_ImageFlagged = value;
					SendPropertyChanged("ImageFlagged");
				}
			}
		}

		[Column(Storage = "_RemoteImageServiceStatus", DbType = "NVarChar(50)")]
		public string RemoteImageServiceStatus
		{
			get
			{
				return _RemoteImageServiceStatus;
			}
			set
			{
				if (_RemoteImageServiceStatus != value)
				{
					SendPropertyChanging();
					_RemoteImageServiceStatus = value;
					SendPropertyChanged("RemoteImageServiceStatus");
				}
			}
		}

		[Column(Storage = "_RemoteImageService", DbType = "Bit NOT NULL")]
		public bool RemoteImageService
		{
			get
			{
				return _RemoteImageService;
			}
			set
			{
				if (_RemoteImageService != value)
				{
					SendPropertyChanging();
					_RemoteImageService = value;
					SendPropertyChanged("RemoteImageService");
				}
			}
		}

		/// <summary>
		/// Arbitrary angle in degrees, separate from Orientation; RenderTempImage turns a non-zero
		/// value into a rotated temporary copy through rotateImageAngel, and the cropped preview
		/// getters pass it to FlowImage.
		/// </summary>
		[Column(Storage = "_RotationAngle", DbType = "Int NOT NULL")]
		public int RotationAngle
		{
			get
			{
				return _RotationAngle;
			}
			set
			{
				if (_RotationAngle != value)
				{
					SendPropertyChanging();
					_RotationAngle = value;
					SendPropertyChanged("RotationAngle");
				}
			}
		}

		/// <summary>
		/// A non-empty id marks the image as already sent to SYDEVEX; crop changes and becoming
		/// primary then set ReSydevex so it is sent again.
		/// </summary>
		[Column(Storage = "_SydevexSubjectImageID", DbType = "NVarChar(128)")]
		public string SydevexSubjectImageID
		{
			get
			{
				return _SydevexSubjectImageID;
			}
			set
			{
				if (_SydevexSubjectImageID != value)
				{
					SendPropertyChanging();
					_SydevexSubjectImageID = value;
					SendPropertyChanged("SydevexSubjectImageID");
				}
			}
		}

		[Column(Storage = "_ReSydevex", DbType = "Bit NOT NULL")]
		public bool ReSydevex
		{
			get
			{
				return _ReSydevex;
			}
			set
			{
				if (_ReSydevex != value)
				{
					SendPropertyChanging();
					_ReSydevex = value;
					SendPropertyChanged("ReSydevex");
				}
			}
		}

		[Column(Storage = "_SortOrder", DbType = "Int NOT NULL")]
		public int SortOrder
		{
			get
			{
				return _SortOrder;
			}
			set
			{
				if (_SortOrder != value)
				{
					SendPropertyChanging();
					_SortOrder = value;
					SendPropertyChanged("SortOrder");
				}
			}
		}

		/// <summary>
		/// The association setters replace the collection contents through Assign, which runs the
		/// attach and detach callbacks for each entity added or removed.
		/// </summary>
		[Association(Name = "SubjectImage_OrderImageOption", Storage = "_OrderImageOptions", ThisKey = "SubjectImageID", OtherKey = "SubjectImageID")]
		public EntitySet<OrderImageOption> OrderImageOptions
		{
			get
			{
				return _OrderImageOptions;
			}
			set
			{
				_OrderImageOptions.Assign(value);
			}
		}

		[Association(Name = "SubjectImage_OrderProductImage", Storage = "_OrderProductImages", ThisKey = "SubjectImageID", OtherKey = "SubjectImageID")]
		public EntitySet<OrderProductImage> OrderProductImages
		{
			get
			{
				return _OrderProductImages;
			}
			set
			{
				_OrderProductImages.Assign(value);
			}
		}

		[Association(Name = "SubjectImage_OrderProductNode", Storage = "_OrderProductNodes", ThisKey = "SubjectImageID", OtherKey = "SubjectImageID")]
		public EntitySet<OrderProductNode> OrderProductNodes
		{
			get
			{
				return _OrderProductNodes;
			}
			set
			{
				_OrderProductNodes.Assign(value);
			}
		}

		[Association(Name = "SubjectImage_SubjectImageType", Storage = "_SubjectImageTypes", ThisKey = "SubjectImageID", OtherKey = "SubjectImageID")]
		public EntitySet<SubjectImageType> SubjectImageTypes
		{
			get
			{
				return _SubjectImageTypes;
			}
			set
			{
				_SubjectImageTypes.Assign(value);
			}
		}

		/// <summary>
		/// Keeps both sides of the association in step: the image is removed from the old subject's
		/// SubjectImages, added to the new one's, and the raw SubjectID follows the new subject or
		/// falls back to 0 when set to null.
		/// </summary>
		[Association(Name = "Subject_SubjectImage", Storage = "_Subject", ThisKey = "SubjectID", OtherKey = "SubjectID", IsForeignKey = true)]
		public Subject Subject
		{
			get
			{
				return _Subject.Entity;
			}
			set
			{
				Subject entity = _Subject.Entity;
				if (entity != value || !_Subject.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					// The entity reference is cleared before removing from the old collection, so
					// if that removal sets Subject back to null, the equality check above finds
					// nothing left to do and the setter does not recurse.
					if (entity != null)
					{
						_Subject.Entity = null;
						entity.SubjectImages.Remove(this);
					}
					_Subject.Entity = value;
					if (value != null)
					{
						value.SubjectImages.Add(this);
						_SubjectID = value.SubjectID;
					}
					else
					{
						_SubjectID = 0;
					}
					SendPropertyChanged("Subject");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Passes the shared empty-name args, so the DataContext learns that something is about to
		/// change but not which column.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if (this.PropertyChanging != null)
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Attach and detach callbacks for the four EntitySets: each raises PropertyChanging on
		/// this image and sets or clears the child's back-reference.
		/// </summary>
		private void attach_OrderImageOptions(OrderImageOption entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = this;
		}

		private void detach_OrderImageOptions(OrderImageOption entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = null;
		}

		private void attach_OrderProductImages(OrderProductImage entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = this;
		}

		private void detach_OrderProductImages(OrderProductImage entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = null;
		}

		private void attach_OrderProductNodes(OrderProductNode entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = this;
		}

		private void detach_OrderProductNodes(OrderProductNode entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = null;
		}

		private void attach_SubjectImageTypes(SubjectImageType entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = this;
		}

		private void detach_SubjectImageTypes(SubjectImageType entity)
		{
			SendPropertyChanging();
			entity.SubjectImage = null;
		}

		/// <summary>
		/// Null whenever Subject is null; many members dereference it without a check, so they need
		/// a Subject first.
		/// </summary>
		public FlowProjectDataContext FlowProjectDataContext
		{
			get
			{
				if (Subject != null)
				{
					return Subject.FlowProjectDataContext;
				}
				return null;
			}
		}

		/// <summary>
		/// Raises PropertyChanged on every set, even when the value is unchanged.
		/// </summary>
		public int ListIndex
		{
			get
			{
				return listIndex;
			}
			set
			{
				listIndex = value;
				SendPropertyChanged("ListIndex");
			}
		}

		/// <summary>
		/// True for a file name ending in "png" (no dot is required) or for any non-empty settings.
		/// "photo.png" is true; "photo.jpg" with null settings is false.
		/// </summary>
		public bool IsGreenscreen
		{
			get
			{
				if (ImageFileName.ToLower().EndsWith("png") || !string.IsNullOrEmpty(GreenScreenSettings))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Computed from SydevexSubjectImageID; UpdateSYDEVEXStatus has to be called for bindings
		/// to see changes.
		/// </summary>
		public bool IsInSYDEVEX
		{
			get
			{
				if (!string.IsNullOrEmpty(SydevexSubjectImageID))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// True only when the image has a SYDEVEX id and ReSydevex is set, which happens after a
		/// crop change or a primary assignment.
		/// </summary>
		public bool IsInSYDEVEXRedo
		{
			get
			{
				if (!string.IsNullOrEmpty(SydevexSubjectImageID) && ReSydevex)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Exact, case-sensitive comparison with the status string; any other value, including
		/// null, reads as false here and in RemoteImageServiceDone.
		/// </summary>
		public bool RemoteImageServiceInProgress
		{
			get
			{
				if (RemoteImageServiceStatus == "inprogress")
				{
					return true;
				}
				return false;
			}
		}

		public bool RemoteImageServiceDone
		{
			get
			{
				if (RemoteImageServiceStatus == "done")
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// A null DateAssigned concatenates as an empty string, so the tooltip then ends with "--
		/// ".
		/// </summary>
		public string ToolTip => ImageFileName + "\n(" + SourceComputer + ") -- " + DateAssigned;

		/// <summary>
		/// Case-insensitive match of v against the descriptions of assigned image types only;
		/// reading SubjectImageTypeList may create and submit type rows the first time.
		/// </summary>
		public bool FlagCheck(string v)
		{
			foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
			{
				if (subjectImageType.IsAssigned && subjectImageType.ProjectImageType.ImageTypeDesc.ToLower() == v.ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Renders with the stored background as first choice, no ordered background and a JPEG
		/// result.
		/// </summary>
		public string GetRenderedImageFilename()
		{
			return GetRenderedGreenScreenImagePath(null, RenderBgSource.GsSettings, false);
		}

		/// <summary>
		/// With useDefaultBG the project default background is forced. Without it the Order source
		/// is chosen with no ordered background, so the search falls through to the package, stored
		/// and project-default steps.
		/// </summary>
		public string GetRenderedImageFilename(bool useDefaultBG)
		{
			if (useDefaultBG)
			{
				return GetRenderedGreenScreenImagePath(null, RenderBgSource.GsSettings, false, useDefaultBG);
			}
			return GetRenderedGreenScreenImagePath(null, RenderBgSource.Order, false, useDefaultBG);
		}

		/// <summary>
		/// A PNG image is returned as is; a JPEG without settings gets null; otherwise the render
		/// is made and the path of the .png named render in the cache is returned.
		/// </summary>
		public string GetRenderedPngImageFilename(string bg)
		{
			if (IsPng)
			{
				return ImagePathFullRes;
			}
			if (string.IsNullOrEmpty(GreenScreenSettings))
			{
				return null;
			}
			return GetRenderedGreenScreenImagePath(bg, RenderBgSource.GsSettings, true);
		}

		/// <summary>
		/// Sets a centered crop of a print ratio from the processing image's size. Single-format
		/// strings leave num2 at 0, which always takes the first branch. Portrait "8x10" at
		/// 800x1200: 800/0.8 = 1000, so CropW 1, CropH 1000/1200 ≈ 0.833, CropL 0 and CropT ≈
		/// 0.083. Unknown strings return without changes.
		/// </summary>
		public void AutoCrop(string crop)
		{
			double width = GetProcessingImage().Width;
			double height = GetProcessingImage().Height;
			float num = 1f;
			float num2 = 1f;
			bool flag = false;
			if (crop == "8x10 | 10x8")
			{
				num = 0.8f;
				num2 = 0.8f;
				flag = true;
			}
			if (crop == "8x10")
			{
				num = 0.8f;
				num2 = 0f;
				flag = true;
			}
			if (crop == "5x7 | 7x5")
			{
				num = 5f / 7f;
				num2 = 5f / 7f;
				flag = true;
			}
			if (crop == "5x7")
			{
				num = 5f / 7f;
				num2 = 0f;
				flag = true;
			}
			if (!flag)
			{
				return;
			}
			// Each of the four crop assignments below runs its crop hook, so the subject is marked
			// for merge before the single SubmitChanges saves them.
			if (height > width || num2 == 0f)
			{
				double num3 = width / (double)num;
				CropW = 1.0;
				CropH = num3 / height;
				CropL = 0.0;
				CropT = (1.0 - CropH) / 2.0;
				FlowProjectDataContext.SubmitChanges();
			}
			else if (height < width || num2 > 0f)
			{
				// Height-based fit for landscape input. "8x10 | 10x8" at 1200x800: 800/0.8 = 1000,
				// so CropW ≈ 0.833, CropH 1, CropL ≈ 0.083 and CropT 0.
				double num4 = height / (double)num2;
				CropW = num4 / width;
				CropH = 1.0;
				CropL = (1.0 - CropW) / 2.0;
				CropT = 0.0;
				FlowProjectDataContext.SubmitChanges();
			}
		}

		/// <summary>
		/// Raises changes for the two computed SYDEVEX properties, which cannot raise them
		/// themselves.
		/// </summary>
		public void UpdateSYDEVEXStatus()
		{
			SendPropertyChanged("IsInSYDEVEX");
			SendPropertyChanged("IsInSYDEVEXRedo");
		}

		/// <summary>
		/// Raises a change for each color-flag name so bindings re-read the flag getters, which are
		/// computed and cached nowhere.
		/// </summary>
		public void RefreshFlags()
		{
			SendPropertyChanged("IsBlackFlag");
			SendPropertyChanged("IsBlueFlag");
			SendPropertyChanged("IsGrayFlag");
			SendPropertyChanged("IsGreenFlag");
			SendPropertyChanged("IsOrangeFlag");
			SendPropertyChanged("IsPinkFlag");
			SendPropertyChanged("IsRedFlag");
			SendPropertyChanged("IsWhiteFlag");
			SendPropertyChanged("IsYellowFlag");
		}

		/// <summary>
		/// The two shorter overloads forward with no alternate foreground image.
		/// </summary>
		public string GetRenderedGreenScreenImagePath(string OrderedBackground, RenderBgSource bgSource, bool getPng)
		{
			return GetRenderedGreenScreenImagePath(OrderedBackground, bgSource, getPng, null, UseDefaultBG: false);
		}

		public string GetRenderedGreenScreenImagePath(string OrderedBackground, RenderBgSource bgSource, bool getPng, bool UseDefaultBG)
		{
			return GetRenderedGreenScreenImagePath(OrderedBackground, bgSource, getPng, null, UseDefaultBG);
		}

		/// <summary>
		/// Returns a cached green-screen composite for this image, rendering it when absent. The
		/// result is null when the full-resolution file is missing, the unrendered path when the
		/// image has neither settings nor PNG source or no usable background file is found, "" when
		/// a render leaves no file, and otherwise the cached render path (.png named when getPng).
		/// </summary>
		public string GetRenderedGreenScreenImagePath(string OrderedBackground, RenderBgSource bgSource, bool getPng, string altImagePath, bool UseDefaultBG)
		{
			if (File.Exists(ImagePathFullRes))
			{
				string text = GreenScreenSettings;
				// A JPEG without green-screen settings needs no render.
				if (string.IsNullOrEmpty(text) && !IsPng)
				{
					return ImagePathFullRes;
				}
				// Background search, in order: the stored background (GsSettings source) or the
				// ordered background (Order source), the project default when UseDefaultBG, the
				// package whose first image is this one, the stored background, then the project
				// default.
				string text2 = "";
				if (bgSource == RenderBgSource.GsSettings && !string.IsNullOrEmpty(GreenScreenBackground))
				{
					text2 = GreenScreenBackground;
				}
				else if (bgSource == RenderBgSource.Order && OrderedBackground != null)
				{
					text2 = OrderedBackground;
				}
				if (UseDefaultBG)
				{
					text2 = Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground;
				}
				// The loop does not break, so when several packages name this image as their first
				// image, the last one's default background wins.
				if (string.IsNullOrEmpty(text2) && Subject.SubjectOrder != null && Subject.SubjectOrder.OrderPackages != null && Subject.SubjectOrder.OrderPackages.Count > 0)
				{
					foreach (OrderPackage orderPackage in Subject.SubjectOrder.OrderPackages)
					{
						if (orderPackage.FirstImage != null && orderPackage.FirstImage.SubjectImageID == SubjectImageID)
						{
							text2 = orderPackage.DefaultBackgound.FullPath;
						}
					}
				}
				if (string.IsNullOrEmpty(text2))
				{
					text2 = GreenScreenBackground;
				}
				// With UseDefaultBG the project default overrides any package or stored background
				// chosen above, even when the default is empty; in that case the next check
				// returns the unrendered path.
				if (UseDefaultBG || (string.IsNullOrEmpty(text2) && !string.IsNullOrEmpty(Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground)))
				{
					text2 = Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground;
				}
				if (string.IsNullOrEmpty(text2) || !File.Exists(text2))
				{
					return ImagePathFullRes;
				}
				GreenScreenCache.Initialize(ImagePathFullRes);
				FileInfo fileInfo = new FileInfo(ImagePathFullRes);
				string text3 = fileInfo.Name;
				// For an ordered JPEG render the background is re-resolved from the master list by
				// file name, and its index is appended to the cache file name so each background
				// keeps its own cached render; "IMG_01.jpg" with background index 3 becomes
				// "IMG_01_3.jpg".
				if (OrderedBackground != null && !getPng)
				{
					List<GreenScreenBackground> greenScreenBackgrounds = Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds;
					int num = 0;
					if (!string.IsNullOrEmpty(OrderedBackground))
					{
						try
						{
							// First throws when no background has that file name; the catch leaves
							// the index at 0, so the first background in the list is used.
							num = greenScreenBackgrounds.IndexOf(greenScreenBackgrounds.First((GreenScreenBackground g) => g.FileName == new FileInfo(OrderedBackground).Name));
						}
						catch
						{
						}
					}
					text2 = greenScreenBackgrounds[num].FullPath;
					text3 = fileInfo.Name.Replace(ExtensionUtility.GetFileNameRoot(fileInfo.Name), ExtensionUtility.GetFileNameRoot(fileInfo.Name) + "_" + num);
				}
				int orientation = Orientation;
				// The render target always lives in the image's cache directory with a .jpg name;
				// "IMG_01.png" there becomes "IMG_01.jpg".
				string text4 = Path.Combine(GreenScreenCache.GetCacheDirectory(ImagePathFullRes), text3);
				if (text4.ToLower().EndsWith(".png"))
				{
					text4 = text4.Replace(".png", ".jpg").Replace(".PNG", ".jpg");
				}
				// An existing alternate image replaces the full-resolution foreground, and its
				// orientation is set to 0 so no rotation is applied to it.
				string text5 = ImagePathFullRes;
				if (altImagePath != null && File.Exists(altImagePath))
				{
					text5 = altImagePath;
					orientation = 0;
				}
				// A PNG foreground is copied to the render path once and then rendered with null
				// settings, so no green-screen selection is passed for it.
				if (text5.ToLower().EndsWith("png") && !File.Exists(text4))
				{
					File.Copy(text5, text4);
				}
				if (text5.ToLower().EndsWith("png"))
				{
					text = null;
				}
				GreenScreenCacheData greenScreenCacheData = new GreenScreenCacheData
				{
					ForegroundPath = text5,
					RenderPath = text4,
					Orientation = orientation,
					BackgroundPath = text2,
					GreenScreenSettings = text
				};
				// The cache check, render and cache store happen under the static lock, so two
				// callers asking for the same render do not both produce it.
				lock (_renderGreenScreenLock)
				{
					if (GreenScreenCache.CachedImageRenderExists(greenScreenCacheData))
					{
						// The .png form of the render path is returned without checking here that
						// such a file exists.
						if (getPng)
						{
							return text4.Replace(".JPG", ".png").Replace(".jpg", ".png");
						}
						return text4;
					}
					// After rendering, the entry is stored in the cache only if the output file
					// exists, so a failed render is tried again on the next call.
					RenderGsToFile(greenScreenCacheData);
					if (File.Exists(text4))
					{
						GreenScreenCache.StoreCachedImageRender(greenScreenCacheData);
						if (getPng)
						{
							return text4.Replace(".JPG", ".png").Replace(".jpg", ".png");
						}
						return text4;
					}
				}
				logger.Warn("LayoutRender: SubjectImage image green screen renderPath doesn't exist: {0}", text4);
				return "";
			}
			// A missing source file yields null, unlike a failed render, which yields "".
			logger.Warn("LayoutRender: SubjectImage image path does not exist: {0}", ImagePathFullRes);
			return null;
		}

		/// <summary>
		/// Render helper for RenderTempImage. The returned path uses newImageName's file name,
		/// while the cache entry renders to ImageFileName's name; they match when the caller passes
		/// ImagePathFullRes. When any of Red, Green or Blue is above zero, the PNG render is
		/// shifted by those offsets and rendered again.
		/// </summary>
		private string RenderGS(string newImageName, string bgPath)
		{
			// Reading Thumbnail updates PngEditUrl, FlowImage's file name and Orientation before
			// they are used below.
			_ = Thumbnail;
			string cacheDirectory = GreenScreenCache.GetCacheDirectory(ImagePathFullRes);
			string text = Path.Combine(cacheDirectory, Path.GetFileName(newImageName));
			logger.Info("RenderGS_A");
			GreenScreenCacheData greenScreenCacheData = new GreenScreenCacheData
			{
				ForegroundPath = ImagePathFullRes,
				RenderPath = Path.Combine(cacheDirectory, Path.GetFileName(ImageFileName)),
				Orientation = Orientation,
				BackgroundPath = bgPath,
				GreenScreenSettings = GreenScreenSettings
			};
			logger.Info("RenderGS_B");
			lock (_renderGreenScreenLock)
			{
				if (GreenScreenCache.CachedImageRenderExists(greenScreenCacheData))
				{
					return text;
				}
				logger.Info("RenderGS_C");
				RenderGsToFile(greenScreenCacheData);
				// Only positive offsets trigger this pass; an image whose channels are all zero or
				// negative is not shifted here.
				if (Red > 0.0 || Green > 0.0 || Blue > 0.0)
				{
					string renderedPngImageFilename = GetRenderedPngImageFilename(null);
					if (renderedPngImageFilename != null)
					{
						// OnLoad caching reads the whole file during EndInit, so the same PNG file
						// can be overwritten further down.
						BitmapImage source = new BitmapImage();
						source.BeginInit();
						source.CacheOption = BitmapCacheOption.OnLoad;
						source.UriSource = new Uri(renderedPngImageFilename);
						source.EndInit();
						source.CacheOption = BitmapCacheOption.OnLoad;
						System.Windows.Media.PixelFormat format = PixelFormats.Bgra32;
						WriteableBitmap writeableBitmap = new WriteableBitmap(new FormatConvertedBitmap(source, format, null, 0.0));
						int pixelWidth = writeableBitmap.PixelWidth;
						int pixelHeight = writeableBitmap.PixelHeight;
						int backBufferStride = writeableBitmap.BackBufferStride;
						byte[] array = new byte[backBufferStride * pixelHeight];
						writeableBitmap.CopyPixels(array, backBufferStride, 0);
						// Bgra32 stores each pixel as blue, green, red, alpha, so bytes i, i+1 and
						// i+2 get the Blue, Green and Red offsets and alpha is untouched. A blue
						// byte of 250 with Blue 10 gives 260, clamped to 255.
						for (int i = 0; i < array.Length; i += 4)
						{
							double num = Math.Min(Math.Max((double)(int)array[i] + Blue, 0.0), 255.0);
							double num2 = Math.Min(Math.Max((double)(int)array[i + 1] + Green, 0.0), 255.0);
							double num3 = Math.Min(Math.Max((double)(int)array[i + 2] + Red, 0.0), 255.0);
							if (num3 > 255.0)
							{
								num3 = 255.0;
							}
							if (num3 < 0.0)
							{
								num3 = 0.0;
							}
							if (num2 > 255.0)
							{
								num2 = 255.0;
							}
							if (num2 < 0.0)
							{
								num2 = 0.0;
							}
							if (num > 255.0)
							{
								num = 255.0;
							}
							if (num < 0.0)
							{
								num = 0.0;
							}
							array[i] = (byte)num;
							array[i + 1] = (byte)num2;
							array[i + 2] = (byte)num3;
						}
						// The shifted pixels are written back over the full bitmap, cloned and
						// saved as PNG over the rendered file before the scene is rendered again
						// from the cache data.
						writeableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, pixelWidth, pixelHeight), array, backBufferStride, 0);
						WriteableBitmap writeableBitmap2 = writeableBitmap.Clone();
						if (renderedPngImageFilename != string.Empty)
						{
							using (FileStream stream = new FileStream(renderedPngImageFilename, FileMode.Create))
							{
								new PngBitmapEncoder
								{
									Frames = { BitmapFrame.Create(writeableBitmap2) }
								}.Save(stream);
							}
						}
						RenderGsToFile(greenScreenCacheData);
					}
				}
				// The cache entry is stored only when the returned path exists; otherwise the
				// method logs and returns "".
				if (File.Exists(text))
				{
					GreenScreenCache.StoreCachedImageRender(greenScreenCacheData);
					return text;
				}
				logger.Info("RenderGS_D");
			}
			return "";
		}

		/// <summary>
		/// Renders either in-process through DRAROTIXRenderer or, when the RENDER_GS_EXTERNAL
		/// setting is on, in the Flow.GreenScreen.exe child process, which reads the serialized
		/// cache data from standard input.
		/// </summary>
		private static void RenderGsToFile(GreenScreenCacheData cacheData)
		{
			if (ConfigUtil.GetBoolSetting("RENDER_GS_EXTERNAL"))
			{
				logger.Info("RENDER_GS_EXTERNAL");
				string fileName = "Flow.GreenScreen.exe";
				string arguments = "";
				string text = ObjectSerializer.SerializeString(cacheData);
				logger.Info("Starting Flow.GreenScren");
				Process process = Process.Start(new ProcessStartInfo(fileName, arguments)
				{
					CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true
				});
				// Standard input is closed after writing so the child sees the end of its input;
				// ReadToEnd then waits until the child closes its output.
				process.StandardInput.Write(text);
				process.StandardInput.Close();
				// Empty output counts as success; any output at all triggers an in-process render
				// as a fallback.
				if (string.IsNullOrEmpty(process.StandardOutput.ReadToEnd()))
				{
					logger.Info("External Render Complete - No Errors");
				}
				else
				{
					try
					{
						DRAROTIXRenderer.RenderToFile(cacheData);
						logger.Info("Internal Render Complete - No Errors ");
					}
					catch (Exception ex)
					{
						logger.Error("ERROR External GS Render: " + ex.Message);
						// A fallback failure is logged and rethrown as a new Exception that
						// carries only the original message.
						throw new Exception(ex.Message);
					}
				}
			}
			else
			{
				logger.Info("Render GS Internal");
				DRAROTIXRenderer.RenderToFile(cacheData);
			}
		}

		public string GetImagePath(bool renderGreenScreen)
		{
			return GetImagePath(renderGreenScreen, null, null);
		}

		public string GetImagePath(bool renderGreenScreen, string GreenScreenBackground)
		{
			return GetImagePath(renderGreenScreen, GreenScreenBackground, null);
		}

		/// <summary>
		/// With renderGreenScreen the given background is treated as the ordered background with a
		/// JPEG result; without it the full-resolution path is returned and no rendering happens.
		/// </summary>
		public string GetImagePath(bool renderGreenScreen, string GreenScreenBackground, string altImagePath)
		{
			if (renderGreenScreen)
			{
				return GetRenderedGreenScreenImagePath(GreenScreenBackground, RenderBgSource.Order, getPng: false, altImagePath, UseDefaultBG: false);
			}
			return ImagePathFullRes;
		}

		/// <summary>
		/// Pushes the current crop to the linked group image; nothing happens for an image without
		/// GroupImageGuid.
		/// </summary>
		public void UpdateGroupImageCrop()
		{
			if (IsGroupImage)
			{
				GroupImage.UpdateGroupImageCrop(CropT, CropW, CropH, CropL);
			}
		}

		/// <summary>
		/// Looks up by GroupImageGuid first and by matching file name second; a hit is cached,
		/// while a miss leaves the field null so every later read queries again.
		/// </summary>
		public GroupImage GroupImage
		{
			get
			{
				if (IsGroupImage && _groupImage == null)
				{
					_groupImage = (from gi in Subject.FlowProjectDataContext.GroupImages
						where gi.GroupImageGuid == GroupImageGuid
						select gi).FirstOrDefault();
					if (_groupImage == null)
					{
						_groupImage = (from gi in Subject.FlowProjectDataContext.GroupImages
							where gi.ImageFileName == ImageFileName
							select gi).FirstOrDefault();
					}
				}
				return _groupImage;
			}
		}

		public bool IsGroupImage
		{
			get
			{
				if (GroupImageGuid.HasValue)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Built from ImagePath on first use, so it may wrap the thumbnail copy; DisposeImages and
		/// RefreshImage null it so the next read builds a new one.
		/// </summary>
		public FlowImage FlowImage
		{
			get
			{
				if (_flowImage == null)
				{
					_flowImage = new FlowImage(ImagePath);
				}
				return _flowImage;
			}
			set
			{
				_flowImage = value;
			}
		}

		/// <summary>
		/// Flips the cached flag to true once the file appears on disk; nothing here sets it back
		/// to false.
		/// </summary>
		public bool ImageFileExists
		{
			get
			{
				if (!FlowImage.ImageFileExists && File.Exists(ImagePath))
				{
					FlowImage.ImageFileExists = true;
				}
				return FlowImage.ImageFileExists;
			}
		}

		/// <summary>
		/// Resolved path of the image file, cached after the first successful build; resolving
		/// needs Subject with a data context, and FlowProjectList.First throws when the project
		/// guid is not listed.
		/// </summary>
		public string ImagePath
		{
			get
			{
				if (_imagePath == null && Subject != null && Subject.FlowProjectDataContext != null)
				{
					if (Subject != null)
					{
						_imagePath = Path.Combine(Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.GetFlowProjectImageDirPath(FlowProjectGuid, FlowProjectDataContext.FlowMasterDataContext.FlowProjectList.First((FlowProject fp) => fp.FlowProjectGuid == FlowProjectGuid).IsNetworkProject == true), ImageFileName);
					}
					else if (_subject != null)
					{
						_imagePath = Path.Combine(_subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.GetFlowProjectImageDirPath(FlowProjectGuid, FlowProjectDataContext.FlowMasterDataContext.FlowProjectList.First((FlowProject fp) => fp.FlowProjectGuid == FlowProjectGuid).IsNetworkProject == true), ImageFileName);
					}
				}
				// When a copy exists under a thumbnails subfolder, the cached path switches to it;
				// "images\IMG_01.jpg" becomes "images\thumbnails\IMG_01.jpg", and later reads
				// return that.
				if (_imagePath != null)
				{
					string text = _imagePath.Replace(ImageFileName, "thumbnails\\" + ImageFileName);
					if (File.Exists(text))
					{
						_imagePath = text;
					}
				}
				return _imagePath;
			}
			set
			{
				_imagePath = value;
			}
		}

		/// <summary>
		/// If ImagePath is not inside a folder named "thumbnails" it is the full-resolution file;
		/// otherwise the path is rebuilt from the project image directory and the file name, and
		/// cached.
		/// </summary>
		public string ImagePathFullRes
		{
			get
			{
				if (ImagePath != null && Directory.GetParent(ImagePath).Name != "thumbnails")
				{
					return ImagePath;
				}
				if (_imagePathFullRes == null && Subject != null && Subject.FlowProjectDataContext != null)
				{
					_imagePathFullRes = Path.Combine(Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.GetFlowProjectImageDirPath(FlowProjectGuid, Subject.FlowProjectDataContext.FlowMasterDataContext.FlowProjectList.First((FlowProject fp) => fp.FlowProjectGuid == FlowProjectGuid).IsNetworkProject == true), ImageFileName);
				}
				else if (_imagePathFullRes == null && _subject != null && _subject.FlowProjectDataContext != null)
				{
					_imagePathFullRes = Path.Combine(_subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.GetFlowProjectImageDirPath(FlowProjectGuid, _subject.FlowProjectDataContext.FlowMasterDataContext.FlowProjectList.First((FlowProject fp) => fp.FlowProjectGuid == FlowProjectGuid).IsNetworkProject == true), ImageFileName);
				}
				return _imagePathFullRes;
			}
			set
			{
				_imagePathFullRes = value;
			}
		}

		/// <summary>
		/// Builds an export file name tagged with the chosen background's index in the master
		/// background list. Throws when an ordered background is not in that list, or when the
		/// chosen background is missing from it, which includes the case where no background was
		/// found at all.
		/// </summary>
		public string GetDp2FileName(string OrderedBackground, bool useOriginal, bool forceJpg)
		{
			try
			{
				if (!string.IsNullOrEmpty(OrderedBackground))
				{
					GreenScreenBackground greenScreenBackground = Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault((GreenScreenBackground g) => g.FileName.ToLower() == new FileInfo(OrderedBackground).Name.ToLower());
					if (greenScreenBackground == null)
					{
						logger.Error("Missing ordered background: " + OrderedBackground);
						throw new Exception("Missing ordered background: " + OrderedBackground);
					}
					if (greenScreenBackground.FullPath != null)
					{
						OrderedBackground = greenScreenBackground.FullPath;
					}
				}
				// Background choice: the ordered one, else the stored one if its file exists, else
				// the project default if its file exists; otherwise it stays "" and the lookup
				// below throws.
				int index = 0;
				string backgroundFile = "";
				if (!string.IsNullOrEmpty(OrderedBackground))
				{
					backgroundFile = OrderedBackground;
				}
				else if (GreenScreenBackground != null && File.Exists(GreenScreenBackground))
				{
					backgroundFile = GreenScreenBackground;
				}
				else if (Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground != null && File.Exists(Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground))
				{
					backgroundFile = Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground;
				}
				if (Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds.Any((GreenScreenBackground g) => g.FileName.ToLower() == new FileInfo(backgroundFile).Name.ToLower()))
				{
					index = Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds.IndexOf(Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds.First((GreenScreenBackground g) => g.FileName.ToLower() == new FileInfo(backgroundFile).Name.ToLower()));
				}
				else
				{
					logger.Error("SUBJECT: " + Subject.FormalFullName + "IS MISSING BACKGROUND IMAGE: " + new FileInfo(backgroundFile).Name);
					throw new Exception("SUBJECT: " + Subject.FormalFullName + "IS MISSING BACKGROUND IMAGE: " + new FileInfo(backgroundFile).Name);
				}
				// The index is appended to the name root; a Dp2FileName result of "001_abc.jpg"
				// with index 2 becomes "001_abc_2.jpg".
				string text = Dp2FileName(useOriginal);
				string text2 = text.Replace(ExtensionUtility.GetFileNameRoot(text), ExtensionUtility.GetFileNameRoot(text) + "_" + index);
				// With forceJpg a PNG name is given a .jpg extension, because the export is
				// written as JPEG.
				if (forceJpg && text2.ToLower().EndsWith(".png"))
				{
					text2 = text2.Replace(".png", ".jpg").Replace(".PNG", ".jpg");
				}
				return text2;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// With useOriginal, a plain image keeps its file name and a group image gets the first
		/// four characters of its guid added before the extension. Otherwise the name is a
		/// three-digit sequence and part of the guid: the primary image gets 001, a non-primary
		/// image at ImageList index 3 gets 005.
		/// </summary>
		public string Dp2FileName(bool useOriginal)
		{
			if (useOriginal && !IsGroupImage)
			{
				return ImageFileName;
			}
			if (useOriginal && IsGroupImage)
			{
				FileInfo fileInfo = new FileInfo(ImageFileName);
				return fileInfo.Name.Replace(fileInfo.Extension, "") + "_" + SubjectImageGuid.ToString().Substring(0, 4) + fileInfo.Extension;
			}
			// SubjectImageGuid.Value throws when the guid is null, so this branch needs OnLoaded
			// or a constructor to have set it.
			FileInfo fileInfo2 = new FileInfo(ImagePathFullRes);
			string extension = fileInfo2.Extension;
			string text = SubjectImageGuid.Value.ToString().Replace("-", "");
			int num = Subject.ImageList.IndexOf(this) + 2;
			if (IsPrimary)
			{
				num = 1;
			}
			return num.ToString("000") + "_" + ExtensionUtility.Right(text + extension, 27);
		}

		/// <summary>
		/// The green-screen cache path is the full-resolution path.
		/// </summary>
		public string ImagePathGSCache => ImagePathFullRes;

		/// <summary>
		/// Sends this one read down the background path, whatever the ProcessImagesInBackground
		/// preference says.
		/// </summary>
		public BitmapImage qThumb
		{
			get
			{
				forceThumbnailBackground = true;
				return Thumbnail;
			}
		}

		/// <summary>
		/// Reads one image property as bytes and decodes them with the system default code page,
		/// trimming NUL characters. Returns null when the file is missing or the property cannot be
		/// read, because GetPropertyItem throws and the catch leaves the value null.
		/// </summary>
		private static string GetUserComments(string imagePath)
		{
			if (!File.Exists(imagePath))
			{
				return null;
			}
			byte[] value = null;
			using (System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath))
			{
				try
				{
					value = image.GetPropertyItem(37510).Value;
					image.Dispose();
				}
				catch
				{
					image.Dispose();
				}
			}
			if (value == null)
			{
				return null;
			}
			return Encoding.Default.GetString(value).Trim('\0');
		}

		/// <summary>
		/// Two modes: in background mode (forced or per preference) a worker is started at most
		/// once while the cached result is null, and the cached value, possibly null, is returned
		/// until GetThumbnail_Completed raises Thumbnail. Otherwise the thumbnail is rebuilt on
		/// every read, with crop, rotation and levels applied.
		/// </summary>
		public BitmapImage Thumbnail
		{
			get
			{
				// For a PNG the edit URL is read once from the file's comment property; any value
				// starting with "http" is kept.
				if (IsPng && string.IsNullOrEmpty(PngEditUrl))
				{
					string userComments = GetUserComments(ImagePathFullRes);
					if (userComments != null && userComments.StartsWith("http"))
					{
						PngEditUrl = userComments;
					}
				}
				FlowImage.ImageFilename = ImagePathGSCache;
				if (Subject == null)
				{
					return null;
				}
				if (!File.Exists(ImagePath))
				{
					return FlowProjectDataContext.MissingImage;
				}
				// The force flag is cleared after one use, so only that read is pushed into the
				// background.
				if (forceThumbnailBackground || Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ProcessImagesInBackground)
				{
					if (_updatedThumbnail == null && !thumbnailUpdateInProgress)
					{
						thumbnailUpdateInProgress = true;
						FlowBackgroundWorkerManager.RunWorker(GetThumbnail, GetThumbnail_Completed);
					}
					forceThumbnailBackground = false;
					return _updatedThumbnail;
				}
				// The inline path clears the FlowImage first so it regenerates from the current
				// crop and level values.
				FlowImage.Clear();
				BitmapImage bitmapImage;
				if (Subject.FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
				{
					FlowImage.ImageFilename = ImagePathFullRes;
					bitmapImage = FlowImage.Thumbnail;
				}
				else
				{
					FlowImage.ImageFilename = ImagePathGSCache;
					// Repairs a crop stored with one side only: CropW 1 with CropH 0 becomes full
					// height, and CropH 1 with CropW 0 becomes full width. Each assignment runs
					// the crop hook, which marks the subject for merge.
					if (CropW == 1.0 && CropH == 0.0)
					{
						CropH = 1.0;
					}
					if (CropH == 1.0 && CropW == 0.0)
					{
						CropW = 1.0;
					}
					FlowImage.CropL = CropL;
					FlowImage.CropT = CropT;
					FlowImage.CropW = CropW;
					FlowImage.CropH = CropH;
					FlowImage.RotationAngle = RotationAngle;
					FlowImage.Red = Red;
					FlowImage.Green = Green;
					FlowImage.Blue = Blue;
					FlowImage.Contrast = Contrast;
					FlowImage.Density = Density;
					FlowImage.Sharpen = Sharpen;
					bitmapImage = FlowImage.ThumbnailCropped;
					bitmapImage = FlowImage.AdjustLevels(bitmapImage, Red, Green, Blue, Density, Contrast, Sharpen, Path.GetExtension(ImagePathFullRes));
				}
				// The orientation FlowImage reports is written back to the mapped column, which
				// stamps DateModified whenever it differs.
				Orientation = FlowImage.Orientation;
				_updatedThumbnail = bitmapImage;
				bitmapImage = null;
				return _updatedThumbnail;
			}
		}

		/// <summary>
		/// Background worker body: applies crop only, not rotation or levels, stores the result in
		/// _updatedThumbnail and writes Orientation back; the completion handler then announces the
		/// new bitmap.
		/// </summary>
		public void GetThumbnail(object sender, DoWorkEventArgs e)
		{
			BitmapImage updatedThumbnail = default(BitmapImage);
			if (Subject != null && Subject.FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
			{
				updatedThumbnail = FlowImage.Thumbnail;
			}
			else
			{
				FlowImage.CropL = CropL;
				FlowImage.CropT = CropT;
				FlowImage.CropW = CropW;
				FlowImage.CropH = CropH;
				updatedThumbnail = FlowImage.ThumbnailCropped;
			}
			Orientation = FlowImage.Orientation;
			_updatedThumbnail = updatedThumbnail;
		}

		/// <summary>
		/// Clears the in-progress flag and raises Thumbnail and qThumb, so bindings read the stored
		/// result.
		/// </summary>
		private void GetThumbnail_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			thumbnailUpdateInProgress = false;
			SendPropertyChanged("Thumbnail");
			SendPropertyChanged("qThumb");
		}

		/// <summary>
		/// Returns a fast preview straight from FlowImage without storing it, and skips the null
		/// checks on Subject that the other getters make.
		/// </summary>
		public BitmapImage quickThumb()
		{
			if (Subject.FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
			{
				return FlowImage.QuickThumbnail;
			}
			FlowImage.CropL = CropL;
			FlowImage.CropT = CropT;
			FlowImage.CropW = CropW;
			FlowImage.CropH = CropH;
			return FlowImage.QuickThumbnailCropped;
		}

		/// <summary>
		/// Same two modes as Thumbnail, but the inline result is not stored, so each inline read
		/// rebuilds it; only the background worker fills _updatedIntermediateImage.
		/// </summary>
		public BitmapImage IntermediateImage
		{
			get
			{
				if (Subject == null)
				{
					return null;
				}
				if (!File.Exists(ImagePath))
				{
					return FlowProjectDataContext.MissingImage;
				}
				if (forceIntermediateBackground || Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ProcessImagesInBackground)
				{
					if (_updatedIntermediateImage == null && !intermediateUpdateInProgress)
					{
						intermediateUpdateInProgress = true;
						FlowBackgroundWorkerManager.RunWorker(GetIntermediateImage, GetIntermediateImage_Completed);
					}
					forceIntermediateBackground = false;
					return _updatedIntermediateImage;
				}
				BitmapImage result;
				if (Subject.FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
				{
					FlowImage.ImageFilename = ImagePathFullRes;
					result = FlowImage.IntermediateImage;
				}
				else
				{
					FlowImage.ImageFilename = ImagePathGSCache;
					FlowImage.CropL = CropL;
					FlowImage.CropT = CropT;
					FlowImage.CropW = CropW;
					FlowImage.CropH = CropH;
					FlowImage.RotationAngle = RotationAngle;
					result = FlowImage.IntermediateImageCropped;
				}
				Orientation = FlowImage.Orientation;
				return result;
			}
		}

		/// <summary>
		/// Worker body for IntermediateImage; it applies crop and rotation when original files are
		/// not shown and writes Orientation back.
		/// </summary>
		public void GetIntermediateImage(object sender, DoWorkEventArgs e)
		{
			BitmapImage updatedIntermediateImage = default(BitmapImage);
			if (Subject.FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
			{
				updatedIntermediateImage = FlowImage.IntermediateImage;
			}
			else
			{
				FlowImage.CropL = CropL;
				FlowImage.CropT = CropT;
				FlowImage.CropW = CropW;
				FlowImage.CropH = CropH;
				FlowImage.RotationAngle = RotationAngle;
				updatedIntermediateImage = FlowImage.IntermediateImageCropped;
			}
			Orientation = FlowImage.Orientation;
			_updatedIntermediateImage = updatedIntermediateImage;
		}

		private void GetIntermediateImage_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			intermediateUpdateInProgress = false;
			SendPropertyChanged("IntermediateImage");
		}

		/// <summary>
		/// Synchronous processing bitmap with the color levels applied; AutoCrop reads its Width
		/// and Height to size the crop.
		/// </summary>
		public BitmapImage GetProcessingImage()
		{
			if (Subject == null)
			{
				return null;
			}
			if (!File.Exists(ImagePath))
			{
				return FlowProjectDataContext.MissingImage;
			}
			BitmapImage bitmapImage = FlowImage.GetProcessingImage();
			return FlowImage.AdjustLevels(bitmapImage, Red, Green, Blue, Density, Contrast, Sharpen, Path.GetExtension(ImagePathFullRes));
		}

		/// <summary>
		/// In background mode the worker stores the uncropped processing image whatever
		/// ShowOriginalFile says; the inline path crops and rotates when originals are not shown.
		/// Inline results are not stored.
		/// </summary>
		public BitmapImage ProcessingImage
		{
			get
			{
				if (Subject == null)
				{
					return null;
				}
				if (!File.Exists(ImagePath))
				{
					return FlowProjectDataContext.MissingImage;
				}
				if (forceProcessingImageBackground || Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ProcessImagesInBackground)
				{
					forceProcessingImageBackground = false;
					if (_updatedProcessingImage == null && !ProcessingImageUpdateInProgress)
					{
						ProcessingImageUpdateInProgress = true;
						FlowBackgroundWorkerManager.RunWorker(GetProcessingImage, GetProcessingImage_Completed);
					}
					forceProcessingImageBackground = false;
					return _updatedProcessingImage;
				}
				BitmapImage result;
				if (Subject.FlowProjectDataContext.FlowMasterDataContext.ShowOriginalFile)
				{
					result = FlowImage.ProcessingImage;
				}
				else
				{
					FlowImage.CropL = CropL;
					FlowImage.CropT = CropT;
					FlowImage.CropW = CropW;
					FlowImage.CropH = CropH;
					FlowImage.RotationAngle = RotationAngle;
					result = FlowImage.ProcessingImageCropped;
				}
				Orientation = FlowImage.Orientation;
				return result;
			}
		}

		public void GetProcessingImage(object sender, DoWorkEventArgs e)
		{
			BitmapImage updatedProcessingImage = FlowImage.ProcessingImage;
			Orientation = FlowImage.Orientation;
			_updatedProcessingImage = updatedProcessingImage;
		}

		private void GetProcessingImage_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			ProcessingImageUpdateInProgress = false;
			SendPropertyChanged("ProcessingImage");
		}

		/// <summary>
		/// Reading it builds the list on first access, which may create and submit SubjectImageType
		/// rows.
		/// </summary>
		public FlowObservableCollection<SubjectImageType> SubjectImageTypeList
		{
			get
			{
				if (_subjectImageTypeList == null)
				{
					SetSubjectImageTypeList();
				}
				return _subjectImageTypeList;
			}
		}

		/// <summary>
		/// These attributes let the catch below also receive corrupted-state exceptions, which .NET
		/// Framework otherwise does not pass to managed catch blocks.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		private void SetSubjectImageTypeList()
		{
			try
			{
				// For an image with no type rows yet, one unassigned row is created per project
				// image type; the subject's exclusive and max-uses handlers are wired only to rows
				// created here, not to rows loaded later.
				if (SubjectImageTypes.Count == 0)
				{
					bool flag = false;
					foreach (ProjectImageType projectImageType in Subject.FlowProjectDataContext.ProjectImageTypes)
					{
						SubjectImageType subjectImageType = new SubjectImageType();
						subjectImageType.SubjectImage = this;
						subjectImageType.ProjectImageType = projectImageType;
						subjectImageType.IsAssigned = false;
						SubjectImageTypes.Add(subjectImageType);
						if (projectImageType.IsExclusive)
						{
							subjectImageType.ExclusiveImageTypeAssign += Subject.SubjectImageType_ExclusiveImageTypeAssign;
						}
						if (projectImageType.MaxUses > 0)
						{
							subjectImageType.MaxUsesImageTypeAssign += Subject.SubjectImageType_MaxUsesImageTypeAssign;
						}
						flag = true;
					}
					if (flag)
					{
						Subject.FlowProjectDataContext.SubmitChanges();
					}
				}
				// Flag colors: "green" by default, "check" for the type described exactly
				// "Primary", and a configured color from ImageTypeColors overrides both,
				// lowercased.
				foreach (SubjectImageType item in _SubjectImageTypes)
				{
					item.ImageFlag = "green";
					if (item.ProjectImageType.ImageTypeDesc == "Primary")
					{
						item.ImageFlag = "check";
					}
					if (FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(item.ProjectImageType.ImageTypeDesc))
					{
						item.ImageFlag = FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[item.ProjectImageType.ImageTypeDesc].ToLower();
					}
				}
				_subjectImageTypeList = new FlowObservableCollection<SubjectImageType>(SubjectImageTypes);
			}
			catch (Exception)
			{
				// Any failure leaves an empty list, which is cached, so later reads do not retry
				// the build.
				_subjectImageTypeList = new FlowObservableCollection<SubjectImageType>();
			}
		}

		/// <summary>
		/// Setting it raises IsVisible too, because IsVisible is derived from it.
		/// </summary>
		public bool IsSuppressed
		{
			get
			{
				return _isSuppressed;
			}
			set
			{
				_isSuppressed = value;
				SendPropertyChanged("IsSuppressed");
				SendPropertyChanged("IsVisible");
			}
		}

		public bool IsVisible => !IsSuppressed;

		public bool IsNotPrimary => !IsPrimary;

		/// <summary>
		/// True when any assigned image type's configured color equals "black" ignoring case; the
		/// other color flags below run the same test with their own color name.
		/// </summary>
		public bool IsBlackFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "black")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsBlueFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "blue")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsGrayFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "gray")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsOrangeFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "orange")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPinkFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "pink")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsRedFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "red")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsWhiteFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "white")
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsYellowFlag
		{
			get
			{
				foreach (SubjectImageType subjectImageType in SubjectImageTypeList)
				{
					if (subjectImageType.IsAssigned && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(subjectImageType.ProjectImageType.ImageTypeDesc) && FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[subjectImageType.ProjectImageType.ImageTypeDesc].ToLower() == "yellow")
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Reading this property raises change notifications for every color flag and always
		/// returns false, so a binding on it makes the flags refresh.
		/// </summary>
		public bool IsForceCheckFlag
		{
			get
			{
				RefreshFlags();
				return false;
			}
		}

		/// <summary>
		/// Stores the subject only in _subject and creates a fresh guid; the association and
		/// SubjectID are left unset until Subject is assigned.
		/// </summary>
		public SubjectImage(Subject subject)
			: this()
		{
			_subject = subject;
			SubjectImageGuid = Guid.NewGuid();
		}

		/// <summary>
		/// Built once from OrderImageOptions ordered by SubjectImageID. An option whose catalog
		/// option is not loaded is resolved by guid, first from the catalog's image options and
		/// then from its general options; options that stay unresolved are left out of the list.
		/// </summary>
		public FlowObservableCollection<OrderImageOption> OrderImageOptionList
		{
			get
			{
				if (_orderImageOptionList == null)
				{
					_orderImageOptionList = new FlowObservableCollection<OrderImageOption>();
					foreach (OrderImageOption item in OrderImageOptions.OrderBy((OrderImageOption si) => si.SubjectImageID))
					{
						if (item.FlowCatalogOption == null && FlowProjectDataContext.FlowProject.FlowCatalog != null)
						{
							if (FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogImageOptionList.Any((FlowCatalogOption fco) => fco.FlowCatalogOptionGuid == item.FlowCatalogOptionGuid))
							{
								item.FlowCatalogOption = FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogImageOptionList.First((FlowCatalogOption fco) => fco.FlowCatalogOptionGuid == item.FlowCatalogOptionGuid);
							}
							if (item.FlowCatalogOption == null && FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogOptionList.Any((FlowCatalogOption fco) => fco.FlowCatalogOptionGuid == item.FlowCatalogOptionGuid))
							{
								item.FlowCatalogOption = FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogOptionList.First((FlowCatalogOption fco) => fco.FlowCatalogOptionGuid == item.FlowCatalogOptionGuid);
							}
						}
						if (item.FlowCatalogOption != null)
						{
							_orderImageOptionList.Add(item);
						}
					}
				}
				return _orderImageOptionList;
			}
		}

		/// <summary>
		/// Drops all cached bitmaps and the FlowImage itself, so the next read rebuilds from
		/// ImagePath. The null check reads the lazy getter, which first creates a FlowImage if none
		/// exists.
		/// </summary>
		public void DisposeImages()
		{
			if (FlowImage != null)
			{
				FlowImage.Clear();
			}
			_updatedThumbnail = null;
			_updatedIntermediateImage = null;
			_updatedProcessingImage = null;
			_flowImage = null;
		}

		/// <summary>
		/// Unlike DisposeImages, keeps the FlowImage instance and only clears its contents and the
		/// cached bitmaps.
		/// </summary>
		public void ClearImage()
		{
			_updatedThumbnail = null;
			_updatedIntermediateImage = null;
			_updatedProcessingImage = null;
			if (FlowImage != null)
			{
				FlowImage.Clear();
			}
		}

		public void RefreshImage()
		{
			RefreshImage(backgroundRefresh: false);
		}

		/// <summary>
		/// Clears every cached bitmap and the FlowImage. With backgroundRefresh, the force flags
		/// are set and each getter is read at once to start its worker; otherwise change
		/// notifications make bindings read the getters again.
		/// </summary>
		public void RefreshImage(bool backgroundRefresh)
		{
			_updatedThumbnail = null;
			_updatedIntermediateImage = null;
			_updatedProcessingImage = null;
			_flowImage = null;
			if (backgroundRefresh)
			{
				forceThumbnailBackground = true;
				forceIntermediateBackground = true;
				forceProcessingImageBackground = true;
				_ = Thumbnail;
				_ = IntermediateImage;
				_ = ProcessingImage;
			}
			else
			{
				SendPropertyChanged("ProcessingImage");
				SendPropertyChanged("IntermediateImage");
				SendPropertyChanged("Thumbnail");
				SendPropertyChanged("IntermediateImageCropped");
				SendPropertyChanged("ThumbnailCropped");
			}
		}

		/// <summary>
		/// Prefixes a two-digit counter to the whole existing name. "IMG.jpg" becomes "01_IMG.jpg";
		/// "05_IMG.jpg" matches the pattern, so the counter is 5 + 1 and the name becomes
		/// "06_05_IMG.jpg".
		/// </summary>
		internal void IncrementFileName()
		{
			string fileNameRoot = ExtensionUtility.GetFileNameRoot(ImageFileName);
			Regex regex = new Regex("^\\d{2}_");
			int num = 1;
			if (regex.IsMatch(fileNameRoot))
			{
				num = int.Parse(ExtensionUtility.Left(fileNameRoot, 2));
				num++;
			}
			ImageFileName = ExtensionUtility.ZeroPad(num, 2) + "_" + ImageFileName;
		}

		public void SubjectImageType_ExclusiveImageTypeAssign(object sender, EventHandler<EventArgs<SubjectImageType>> e)
		{
		}

		/// <summary>
		/// Besides storing the guid, pushes this image's own SubjectImageGuid into every linked
		/// order product node; .Value throws if that guid is null.
		/// </summary>
		internal Guid SubjectGuid
		{
			get
			{
				return _subjectGuid;
			}
			set
			{
				_subjectGuid = value;
				foreach (OrderProductNode orderProductNode in OrderProductNodes)
				{
					orderProductNode.SubjectImageGuid = SubjectImageGuid.Value;
				}
			}
		}

		/// <summary>
		/// Copies the image's settings into a detached instance without Subject, key, IsPrimary,
		/// SortOrder or associations. ImageOriginalFileName is set before ImageFileName, so the PNG
		/// rename hook can adjust it. ReSydevex is copied last, after the crop hooks ran while the
		/// clone had no SYDEVEX id.
		/// </summary>
		internal SubjectImage Clone()
		{
			return new SubjectImage
			{
				SubjectImageGuid = SubjectImageGuid,
				FlowProjectGuid = FlowProjectGuid,
				ImageOriginalFileName = ImageOriginalFileName,
				ImageFileName = ImageFileName,
				ImageFlagged = ImageFlagged,
				Red = Red,
				Green = Green,
				Blue = Blue,
				Sharpen = Sharpen,
				Density = Density,
				Contrast = Contrast,
				CropT = CropT,
				CropL = CropL,
				CropW = CropW,
				CropH = CropH,
				Orientation = Orientation,
				DateAssigned = DateAssigned,
				GroupImageGuid = GroupImageGuid,
				GreenScreenBackground = GreenScreenBackground,
				GreenScreenSettings = GreenScreenSettings,
				SourceComputer = SourceComputer,
				ExistsInOnlineGallery = ExistsInOnlineGallery,
				RemoteImageService = RemoteImageService,
				RemoteImageServiceStatus = RemoteImageServiceStatus,
				RotationAngle = RotationAngle,
				SydevexSubjectImageID = SydevexSubjectImageID,
				ReSydevex = ReSydevex
			};
		}

		/// <summary>
		/// Adds an option only if none with the same catalog option guid exists, otherwise returns
		/// null. The insert is queued with InsertOnSubmit but not submitted here; the cached list
		/// is reset and the subject is told to refresh its own list.
		/// </summary>
		public OrderImageOption AddCatalogOption(FlowCatalogOption flowCatalogOption)
		{
			if (OrderImageOptions.Count((OrderImageOption oio) => oio.FlowCatalogOptionGuid == flowCatalogOption.FlowCatalogOptionGuid) == 0)
			{
				OrderImageOption orderImageOption = new OrderImageOption(flowCatalogOption, this);
				orderImageOption.TaxFactor = flowCatalogOption.FlowCatalog.TaxRate;
				orderImageOption.FlowCatalogOption = flowCatalogOption;
				orderImageOption.FlowCatalogOptionGuid = flowCatalogOption.FlowCatalogOptionGuid;
				orderImageOption.ResourceURL = flowCatalogOption.NordaTiaCatalogOption.ResourceURL;
				orderImageOption.DateAdded = DateTime.Now;
				OrderImageOptions.Add(orderImageOption);
				Subject.FlowProjectDataContext.OrderImageOptions.InsertOnSubmit(orderImageOption);
				_orderImageOptionList = null;
				SendPropertyChanged("OrderImageOptionList");
				Subject.UpdateOrderImageOptionList();
				return orderImageOption;
			}
			return null;
		}

		/// <summary>
		/// Unlike AddCatalogOption, submits the delete immediately, then resets the cached list and
		/// tells the subject.
		/// </summary>
		internal void RemoveCatalogOption(OrderImageOption orderImageOption)
		{
			if (OrderImageOptions.Contains(orderImageOption))
			{
				FlowProjectDataContext.OrderImageOptions.DeleteOnSubmit(orderImageOption);
				FlowProjectDataContext.SubmitChanges();
				_orderImageOptionList = null;
				SendPropertyChanged("OrderImageOptionList");
				Subject.UpdateOrderImageOptionList();
			}
		}

		/// <summary>
		/// Returns ImagePath when there are no green-screen settings. Otherwise the result is a
		/// .png name in the temp directory, "IMG_01.jpg" giving "IMG_01.png"; the dropout is
		/// rendered from ImagePath, which may be the thumbnail copy, only when the file is missing
		/// and renderIfMissing is set.
		/// </summary>
		public string GetDropoutImagePath(bool renderIfMissing)
		{
			if (string.IsNullOrEmpty(GreenScreenSettings))
			{
				return ImagePath;
			}
			string text = Path.Combine(FlowContext.FlowTempDirPath, ImageFileName.Replace(new FileInfo(ImagePath).Extension, ".png"));
			if (!File.Exists(text) & renderIfMissing)
			{
				SelectionConfiguration config = SelectionConfiguration.FromXmlStr(GreenScreenSettings);
				GreenScreenAlgorithm.CreateDropoutImage(new System.Drawing.Bitmap(ImagePath), config, null).Save(text);
			}
			return text;
		}

		/// <summary>
		/// Renders a dropout of the given image on every call, saves it to the temp .png path,
		/// overwriting it, and returns the bitmap to the caller to dispose.
		/// </summary>
		public System.Drawing.Bitmap GetDropoutImage(System.Drawing.Image img)
		{
			if (string.IsNullOrEmpty(GreenScreenSettings))
			{
				return new System.Drawing.Bitmap(img);
			}
			string path = Path.Combine(FlowContext.FlowTempDirPath, ImageFileName.Replace(new FileInfo(ImagePath).Extension, ".png"));
			SelectionConfiguration config = SelectionConfiguration.FromXmlStr(GreenScreenSettings);
			System.Drawing.Bitmap bitmap = GreenScreenAlgorithm.CreateDropoutImage(new System.Drawing.Bitmap(img), config, null);
			bitmap.Save(path);
			return bitmap;
		}

		/// <summary>
		/// Same temp-path rule as GetDropoutImagePath but passes the raw settings string to
		/// RenderDropOutToBitmap, and returns the full-resolution path when there are no settings.
		/// </summary>
		public string GetBasicDropoutImagePath(bool renderIfMissing)
		{
			if (string.IsNullOrEmpty(GreenScreenSettings))
			{
				return ImagePathFullRes;
			}
			string text = Path.Combine(FlowContext.FlowTempDirPath, ImageFileName.Replace(new FileInfo(ImagePath).Extension, ".png"));
			if (!File.Exists(text) & renderIfMissing)
			{
				GreenScreenAlgorithm.RenderDropOutToBitmap(new System.Drawing.Bitmap(ImagePath), GreenScreenSettings, null).Save(text);
			}
			return text;
		}

		/// <summary>
		/// Renders from the full-resolution file and stamps the given DPI; returns null when there
		/// are no settings.
		/// </summary>
		public System.Drawing.Bitmap GetBasicDropoutImagePath(float dpi)
		{
			if (string.IsNullOrEmpty(GreenScreenSettings))
			{
				return null;
			}
			System.Drawing.Bitmap bitmap = GreenScreenAlgorithm.RenderDropOutToBitmap(new System.Drawing.Bitmap(ImagePathFullRes), GreenScreenSettings, null);
			bitmap.SetResolution(dpi, dpi);
			return bitmap;
		}

		public void UpdateGS()
		{
			SendPropertyChanged("IsGreenscreen");
		}

		/// <summary>
		/// Takes the incoming image's values when forced, or when the incoming DateModified is set
		/// and the local one is missing or older: local 10:00 and incoming 11:00 merges, an
		/// incoming null never does. Every assignment runs its setter hook, so crop hooks mark the
		/// subject and IsPrimary can rewire orders and submit.
		/// </summary>
		internal void MergeImageData(SubjectImage incomingImage, bool forceMerge, bool forceBlankUpdating)
		{
			if (forceMerge || (incomingImage.DateModified.HasValue && (!DateModified.HasValue || (incomingImage.DateModified > DateModified && incomingImage.DateModified.HasValue && DateModified.HasValue))))
			{
				// A local PNG is never overwritten by an incoming JPEG, in either branch.
				if (ImageFileName.ToLower().EndsWith("png") && incomingImage.ImageFileName.ToLower().EndsWith("jpg"))
				{
					return;
				}
				CropH = incomingImage.CropH;
				CropL = incomingImage.CropL;
				CropT = incomingImage.CropT;
				CropW = incomingImage.CropW;
				Red = incomingImage.Red;
				Green = incomingImage.Green;
				Blue = incomingImage.Blue;
				Density = incomingImage.Density;
				Contrast = incomingImage.Contrast;
				Sharpen = incomingImage.Sharpen;
				// Hooked setters assigned after this line (background, settings, group guid, file
				// names, gallery flag, orientation) stamp DateModified to the current time again
				// whenever their value differs.
				DateModified = incomingImage.DateModified;
				ExistsInOnlineGallery = incomingImage.ExistsInOnlineGallery;
				GreenScreenBackground = incomingImage.GreenScreenBackground;
				GreenScreenSettings = incomingImage.GreenScreenSettings;
				GroupImageGuid = incomingImage.GroupImageGuid;
				ImageFileName = incomingImage.ImageFileName;
				ImageOriginalFileName = incomingImage.ImageOriginalFileName;
				IsPrimary = incomingImage.IsPrimary;
				Orientation = incomingImage.Orientation;
				SourceComputer = incomingImage.SourceComputer;
				RotationAngle = incomingImage.RotationAngle;
				RemoteImageService = incomingImage.RemoteImageService;
				RemoteImageServiceStatus = incomingImage.RemoteImageServiceStatus;
				// The SYDEVEX id and redo flag keep their local values. Only the other fields are
				// taken from the incoming image.
				SydevexSubjectImageID = SydevexSubjectImageID;
				ReSydevex = ReSydevex;
				ImageFlagged = incomingImage.ImageFlagged;
			}
			else if (forceBlankUpdating)
			{
				// The blank-filling branch copies crop only when the local crop is unset (all four
				// at or below 0) or all four equal 1, and copies rotation only when the local
				// angle is 0.
				if (ImageFileName.ToLower().EndsWith("png") && incomingImage.ImageFileName.ToLower().EndsWith("jpg"))
				{
					return;
				}
				if ((CropH <= 0.0 && CropW <= 0.0 && CropT <= 0.0 && CropL <= 0.0) || (CropH == 1.0 && CropW == 1.0 && CropT == 1.0 && CropL == 1.0))
				{
					CropH = incomingImage.CropH;
					CropL = incomingImage.CropL;
					CropT = incomingImage.CropT;
					CropW = incomingImage.CropW;
				}
				if (RotationAngle == 0)
				{
					RotationAngle = incomingImage.RotationAngle;
				}
			}
		}

		/// <summary>
		/// Reads the orientation from the file through FlowImage and stores it in the mapped
		/// column.
		/// </summary>
		internal void UpdateExifOrientation()
		{
			Orientation = FlowImage.UpdateOrientation();
		}

		/// <summary>
		/// Decided by the full-resolution path ending in "png", not by ImageFileName.
		/// </summary>
		public bool IsPng
		{
			get
			{
				if (ImagePathFullRes.ToLower().EndsWith("png"))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Set only by the Thumbnail getter from the PNG's comment property.
		/// </summary>
		public string PngEditUrl { get; private set; }

		public bool HasPngEditurl => !string.IsNullOrEmpty(PngEditUrl);

		/// <summary>
		/// Exports with the stored crop values.
		/// </summary>
		public string RenderTempImage(string OutputDir, bool ApplyCrop, bool renderGreenScreen, string gsBackground, bool returnPng, long jpgQuality, float dpi, bool UseImageNameBGIndex, string newImageName = "")
		{
			return RenderTempImage(OutputDir, ApplyCrop, renderGreenScreen, gsBackground, returnPng, jpgQuality, dpi, UseImageNameBGIndex, CropL, CropT, CropW, CropH, newImageName);
		}

		/// <summary>
		/// Writes an export of the image into OutputDir and returns its path. It resolves the
		/// background, applies the rotation angle and color offsets to temporary copies, then takes
		/// one of four branches: PNG passthrough, green-screen composite, JPEG with transforms, or
		/// plain copy. Each attempt is retried up to five times, 500 ms apart, and the last failure
		/// is rethrown.
		/// </summary>
		public string RenderTempImage(string OutputDir, bool ApplyCrop, bool renderGreenScreen, string gsBackground, bool returnPng, long jpgQuality, float dpi, bool UseImageNameBGIndex, double cL, double cT, double cW, double cH, string newImageName = "")
		{
			// A background given by name or path is swapped for the master list's full path when a
			// background with the same file name (case-sensitive here) exists.
			if (!string.IsNullOrEmpty(gsBackground))
			{
				GreenScreenBackground greenScreenBackground = Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault((GreenScreenBackground g) => g.FileName == new FileInfo(gsBackground).Name);
				string text = null;
				if (greenScreenBackground != null)
				{
					text = greenScreenBackground.FullPath;
				}
				if (text != null)
				{
					gsBackground = text;
				}
			}
			// PNG output is dropped when there is nothing that produces transparency: neither a
			// PNG source nor settings (only a null value counts here, not an empty string).
			if (returnPng && !IsPng && GreenScreenSettings == null)
			{
				returnPng = false;
			}
			// A zero crop width or height means the full dimension, so a crop of 0,0,0,0 becomes
			// the whole image.
			if (cW == 0.0)
			{
				cW = 1.0;
			}
			if (cH == 0.0)
			{
				cH = 1.0;
			}
			// A PNG source exported without green-screen rendering is always written as PNG.
			if (IsPng && !renderGreenScreen)
			{
				returnPng = true;
			}
			string text2 = ImagePathFullRes;
			// A non-zero RotationAngle produces a rotated copy with a random numeric name in the
			// temp directory; later steps read that copy instead of the original.
			if (RotationAngle != 0)
			{
				using (System.Drawing.Bitmap src = new System.Drawing.Bitmap(ImagePathFullRes))
				using (System.Drawing.Bitmap bmp = rotateImageAngel(src, RotationAngle))
				{
					string text3 = FlowContext.FlowTempDirPath + "/" + TicketGenerator.GenerateNumericTicketString(8).Trim() + Path.GetExtension(ImagePathFullRes);
					bmp.Save(text3);
					text2 = text3;
				}
			}
			// Orientation is refreshed from the file; failures are swallowed and the stored value
			// is used.
			try
			{
				UpdateExifOrientation();
			}
			catch (Exception)
			{
			}
			int orientation = Orientation;
			// Any non-zero channel offset produces a temp copy with levels applied to red, green
			// and blue only; sharpen, density and contrast are left to the later branches.
			if (Red != 0.0 || Blue != 0.0 || Green != 0.0)
			{
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.UriSource = new Uri(text2);
				// Decode-time rotation from Orientation is set only when sharpen, density and
				// contrast are all zero.
				if (Sharpen + Density + Contrast == 0.0)
				{
					if (orientation == 90)
					{
						bitmapImage.Rotation = Rotation.Rotate90;
					}
					if (orientation == 180)
					{
						bitmapImage.Rotation = Rotation.Rotate180;
					}
					if (orientation == 270)
					{
						bitmapImage.Rotation = Rotation.Rotate270;
					}
				}
				bitmapImage.EndInit();
				BitmapImage source = ImageLoader.AdjustLevels(bitmapImage, Red, Green, Blue, 0.0, 0.0, 0.0, Path.GetExtension(ImagePathFullRes));
				// The adjusted copy keeps the source extension: PNG is written losslessly, JPEG at
				// quality 100.
				string text4 = FlowContext.FlowTempDirPath + "\\" + TicketGenerator.GenerateNumericTicketString(8).Trim() + Path.GetExtension(ImagePathFullRes);
				if (ImagePathFullRes.ToLower().EndsWith("png"))
				{
					PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
					pngBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
					using (FileStream stream = new FileStream(text4, FileMode.Create))
					{
						pngBitmapEncoder.Save(stream);
					}
				}
				else
				{
					JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
					jpegBitmapEncoder.QualityLevel = 100;
					jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
					using (FileStream stream2 = new FileStream(text4, FileMode.Create))
					{
						jpegBitmapEncoder.Save(stream2);
					}
				}
				text2 = text4;
			}
			int num = 0;
			// Each pass rebuilds the output name and background index from scratch before writing.
			while (num < 5)
			{
				try
				{
					string text5 = ImageFileName;
					if (!string.IsNullOrEmpty(newImageName))
					{
						text5 = newImageName;
					}
					// The output extension follows returnPng; "IMG_01.jpg" with returnPng becomes
					// "IMG_01.png".
					if (returnPng)
					{
						text5 = text5.Replace(".JPG", ".png").Replace(".jpg", ".png");
					}
					else
					{
						text5 = text5.Replace(".PNG", ".JPG").Replace(".png", ".jpg");
					}
					string path = Path.Combine(OutputDir, text5);
					List<GreenScreenBackground> greenScreenBackgrounds = Subject.FlowProjectDataContext.FlowMasterDataContext.GreenScreenBackgrounds;
					int num2 = 0;
					// The background index is only computed for non-PNG output. A given background
					// is looked up by file name ignoring case (a miss leaves index 0); without
					// one, a PNG or green-screen image uses the project default, and with no
					// default the name gets no index.
					if (!returnPng)
					{
						if (!string.IsNullOrEmpty(gsBackground))
						{
							try
							{
								num2 = greenScreenBackgrounds.IndexOf(greenScreenBackgrounds.First((GreenScreenBackground g) => g.FileName.ToLower() == new FileInfo(gsBackground).Name.ToLower()));
							}
							catch
							{
							}
						}
						else if (string.IsNullOrEmpty(gsBackground) && (IsPng || IsGreenscreen))
						{
							if (Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackgroundObject != null)
							{
								gsBackground = Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackgroundObject.FullPath;
								num2 = greenScreenBackgrounds.IndexOf(greenScreenBackgrounds.First((GreenScreenBackground g) => g.FileName.ToLower() == new FileInfo(gsBackground).Name.ToLower()));
							}
							else
							{
								UseImageNameBGIndex = false;
							}
						}
					}
					// The index-tagged name is only used by the green-screen JPEG branch;
					// "IMG_01.jpg" with index 3 becomes "IMG_01_3.jpg".
					string text6 = Path.GetExtension(path);
					string directoryName = Path.GetDirectoryName(path);
					string text7 = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(path));
					string text8 = text7 + text6;
					if (UseImageNameBGIndex)
					{
						text8 = text7 + "_" + num2 + text6;
					}
					JpegSettings jpegSettings = new JpegSettings((int)jpgQuality, false, false);
					if (!Directory.Exists(OutputDir))
					{
						Directory.CreateDirectory(OutputDir);
					}
					// An existing export at this path is deleted first, because the File.Copy
					// calls below do not overwrite.
					if (File.Exists(path))
					{
						File.Delete(path);
					}
					// PNG passthrough: the file is copied as is unless a crop or an adjustment is
					// needed, in which case GraphicsMill applies sharpen, brightness, contrast,
					// rotation and crop in sRGB and saves a PNG.
					if (IsPng && returnPng)
					{
						if (ApplyCrop || Sharpen + Density + Contrast != 0.0)
						{
							Aurigma.GraphicsMill.Bitmap bitmap = new Aurigma.GraphicsMill.Bitmap(text2);
							bitmap.ColorManagement.ColorManagementEngine = Aurigma.GraphicsMill.Transforms.ColorManagementEngine.ColorPipeline;
							bitmap.ColorProfile = ColorProfile.FromSrgb();
							if (Sharpen > 0.0)
							{
								bitmap.Transforms.Sharpen((int)Sharpen);
							}
							// Density is negated and scaled: Density 20 gives Brightness(-0.2);
							// Contrast 15 gives Contrast(0.15).
							if (Density != 0.0)
							{
								double num3 = Density * -1.0;
								bitmap.ColorAdjustment.Brightness((float)num3 * 0.01f);
							}
							if (Contrast != 0.0)
							{
								bitmap.ColorAdjustment.Contrast((float)Contrast * 0.01f);
							}
							if (cW > 0.0 || cH > 0.0)
							{
								if (orientation == 90)
								{
									bitmap.Transforms.Rotate(90f);
								}
								if (orientation == 180)
								{
									bitmap.Transforms.Rotate(180f);
								}
								if (orientation == 270)
								{
									bitmap.Transforms.Rotate(270f);
								}
							}
							// The crop rectangle's width and height are clamped to the bitmap size
							// when cropping; its left and top offsets are used as computed.
							System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle((int)(cL * (double)bitmap.Width), (int)(cT * (double)bitmap.Height), (int)(cW * (double)bitmap.Width), (int)(cH * (double)bitmap.Height));
							if (ApplyCrop)
							{
								if (rectangle.Width > bitmap.Width)
								{
									rectangle.Width = bitmap.Width;
								}
								if (rectangle.Height > bitmap.Height)
								{
									rectangle.Height = bitmap.Height;
								}
								using (Aurigma.GraphicsMill.Transforms.Crop transform = new Aurigma.GraphicsMill.Transforms.Crop(rectangle))
								{
									using (Aurigma.GraphicsMill.Bitmap bitmap2 = transform.Apply(bitmap))
									{
										bitmap2.Save(path, new PngSettings());
									}
								}
							}
							else
							{
								bitmap.Save(path, new PngSettings());
							}
							bitmap.Dispose();
						}
						else
						{
							File.Copy(text2, path);
						}
					}
					else if (renderGreenScreen && (!string.IsNullOrEmpty(GreenScreenSettings) || IsPng))
					{
						// Green-screen composite: a PNG source is loaded, given the DPI and
						// rotated by Orientation; otherwise the subject's cache is cleared and
						// RenderGS renders with the given background or the project default, and
						// its .png result is loaded.
						System.Drawing.Bitmap bitmap3;
						if (IsPng)
						{
							bitmap3 = new System.Drawing.Bitmap(text2);
							bitmap3.SetResolution(dpi, dpi);
							bitmap3 = GetRotatedBmp(bitmap3);
						}
						else
						{
							Subject.ClearGSCache(null);
							string backgroundPath = gsBackground;
							if (backgroundPath == null)
							{
								backgroundPath = Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground;
							}
							logger.Info("Background: " + backgroundPath);
							bitmap3 = new System.Drawing.Bitmap(RenderGS(ImagePathFullRes, backgroundPath).Replace(".JPG", ".png").Replace(".jpg", ".png"));
							bitmap3.SetResolution(dpi, dpi);
						}
						// GetCroppedBmp disposes the bitmap it receives and returns a new one.
						if (ApplyCrop)
						{
							bitmap3 = GetCroppedBmp(bitmap3, cL, cT, cW, cH);
						}
						// PNG output is saved once through GDI+, then reloaded into GraphicsMill
						// for sharpen, brightness and contrast and saved again over the same path.
						if (returnPng)
						{
							bitmap3.Save(path, ImageFormat.Png);
							Aurigma.GraphicsMill.Bitmap bitmap4 = new Aurigma.GraphicsMill.Bitmap(bitmap3);
							bitmap4.ColorManagement.ColorManagementEngine = Aurigma.GraphicsMill.Transforms.ColorManagementEngine.ColorPipeline;
							bitmap4.ColorProfile = ColorProfile.FromSrgb();
							if (Sharpen > 0.0)
							{
								bitmap4.Transforms.Sharpen((int)Sharpen);
							}
							if (Density != 0.0)
							{
								double num4 = Density * -1.0;
								bitmap4.ColorAdjustment.Brightness((float)num4 * 0.01f);
							}
							if (Contrast != 0.0)
							{
								bitmap4.ColorAdjustment.Contrast((float)Contrast * 0.01f);
							}
							bitmap4.Save(path, new PngSettings());
							bitmap4.Dispose();
						}
						else
						{
							// A foreground overlay is looked for beside the background:
							// "Backgrounds\Sky.jpg" leads to "Foregrounds\Sky.png". It is drawn on
							// top only if that file exists.
							string text11 = null;
							if (gsBackground != null)
							{
								string path2 = Path.GetFileNameWithoutExtension(gsBackground) + ".png";
								text11 = Path.Combine(Path.GetDirectoryName(gsBackground).Replace("Backgrounds", "Foregrounds"), path2);
							}
							path = Path.Combine(directoryName, text8);
							if (Sharpen > 0.0 || Density != 0.0 || Contrast != 0.0)
							{
								Aurigma.GraphicsMill.Bitmap bitmap5 = new Aurigma.GraphicsMill.Bitmap(bitmap3);
								bitmap5.ColorManagement.ColorManagementEngine = Aurigma.GraphicsMill.Transforms.ColorManagementEngine.ColorPipeline;
								bitmap5.ColorProfile = ColorProfile.FromSrgb();
								if (Sharpen > 0.0)
								{
									bitmap5.Transforms.Sharpen((int)Sharpen);
								}
								if (Density != 0.0)
								{
									double num5 = Density * -1.0;
									bitmap5.ColorAdjustment.Brightness((float)num5 * 0.01f);
								}
								if (Contrast != 0.0)
								{
									bitmap5.ColorAdjustment.Contrast((float)Contrast * 0.01f);
								}
								bitmap3 = bitmap5.ToGdiPlusBitmap();
							}
							// The composite starts white, then the background is stretched to the
							// foreground's size, then the foreground is drawn at 0,0, then the
							// overlay. The result goes through GraphicsMill as a JPEG at the given
							// quality to the index-tagged name.
							System.Drawing.Bitmap bitmap6 = new System.Drawing.Bitmap(bitmap3.Width, bitmap3.Height);
							bitmap6.SetResolution(dpi, dpi);
							System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap6);
							graphics.Clear(System.Drawing.Color.White);
							graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
							graphics.SmoothingMode = SmoothingMode.AntiAlias;
							if (gsBackground != null && File.Exists(gsBackground))
							{
								System.Drawing.Bitmap image = new System.Drawing.Bitmap(gsBackground);
								graphics.DrawImage(image, new System.Drawing.Rectangle(0, 0, bitmap3.Width, bitmap3.Height));
								image.Dispose();
							}
							graphics.DrawImage(bitmap3, 0, 0);
							if (text11 != null && File.Exists(text11))
							{
								System.Drawing.Bitmap image2 = new System.Drawing.Bitmap(text11);
								graphics.DrawImage(image2, new System.Drawing.Rectangle(0, 0, bitmap3.Width, bitmap3.Height));
								image2.Dispose();
							}
							bitmap3.Dispose();
							Aurigma.GraphicsMill.Bitmap bitmap7 = new Aurigma.GraphicsMill.Bitmap(bitmap6);
							bitmap7.ColorManagement.ColorManagementEngine = Aurigma.GraphicsMill.Transforms.ColorManagementEngine.ColorPipeline;
							bitmap7.ColorProfile = ColorProfile.FromSrgb();
							bitmap7.Save(path, jpegSettings);
							bitmap7.Dispose();
							graphics.Dispose();
							bitmap6.Dispose();
						}
					}
					else if (ApplyCrop || Sharpen + Density + Contrast != 0.0)
					{
						// Non-green-screen export with a crop or an adjustment: GraphicsMill
						// applies sharpen, brightness, contrast and rotation by Orientation, then
						// crops when asked and saves as JPEG at the given quality.
						Aurigma.GraphicsMill.Bitmap bitmap8 = new Aurigma.GraphicsMill.Bitmap(text2);
						bitmap8.ColorManagement.ColorManagementEngine = Aurigma.GraphicsMill.Transforms.ColorManagementEngine.ColorPipeline;
						bitmap8.ColorProfile = ColorProfile.FromSrgb();
						if (Sharpen > 0.0)
						{
							bitmap8.Transforms.Sharpen((int)Sharpen);
						}
						if (Density != 0.0)
						{
							double num6 = Density * -1.0;
							bitmap8.ColorAdjustment.Brightness((float)num6 * 0.01f);
						}
						if (Contrast != 0.0)
						{
							bitmap8.ColorAdjustment.Contrast((float)Contrast * 0.01f);
						}
						if (orientation == 90)
						{
							bitmap8.Transforms.Rotate(90f);
						}
						if (orientation == 180)
						{
							bitmap8.Transforms.Rotate(180f);
						}
						if (orientation == 270)
						{
							bitmap8.Transforms.Rotate(270f);
						}
						if (ApplyCrop)
						{
							if (cW > 0.0 || cH > 0.0)
							{
								using (Aurigma.GraphicsMill.Transforms.Crop transform2 = new Aurigma.GraphicsMill.Transforms.Crop(new System.Drawing.Rectangle((int)(cL * (double)bitmap8.Width), (int)(cT * (double)bitmap8.Height), (int)(cW * (double)bitmap8.Width), (int)(cH * (double)bitmap8.Height))))
								{
									using (Aurigma.GraphicsMill.Bitmap bitmap9 = transform2.Apply(bitmap8))
									{
										bitmap9.Save(path, jpegSettings);
									}
								}
							}
							else
							{
								bitmap8.Save(path, jpegSettings);
							}
						}
						else
						{
							bitmap8.Save(path, jpegSettings);
						}
						bitmap8.Dispose();
					}
					else
					{
						// Nothing to change, so the prepared source (original, rotated or
						// level-adjusted copy) is copied to the output path.
						File.Copy(text2, path);
					}
					return path;
				}
				catch (Exception ex3)
				{
					// A failed attempt is logged and, after a 500 ms pause, retried; the fifth
					// failure is rethrown.
					logger.Error(ex3.Message);
					num++;
					if (num >= 5)
					{
						throw ex3;
					}
					Thread.Sleep(500);
				}
			}
			return "";
		}

		private ImageCodecInfo GetEncoder(ImageFormat format)
		{
			foreach (ImageCodecInfo imageDecoder in ImageCodecInfo.GetImageDecoders())
			{
				if (imageDecoder.FormatID == format.Guid)
				{
					return imageDecoder;
				}
			}
			return null;
		}

		/// <summary>
		/// Rotates the given bitmap in place and returns the same instance; angles other than 90,
		/// 180 and 270 leave it unchanged.
		/// </summary>
		private System.Drawing.Bitmap GetRotatedBmp(System.Drawing.Bitmap img)
		{
			if (Orientation == 90)
			{
				img.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
			}
			if (Orientation == 180)
			{
				img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
			}
			if (Orientation == 270)
			{
				img.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
			}
			return img;
		}

		/// <summary>
		/// When both crop sizes are zero or negative, the whole image is kept: fractions of 100 are
		/// clamped by getCropArea, so a 400x300 image keeps width 400 - 0 and height 300 - 0.
		/// </summary>
		private System.Drawing.Bitmap GetCroppedBmp(System.Drawing.Bitmap img, double cL, double cT, double cW, double cH)
		{
			if (cW > 0.0 || cH > 0.0)
			{
				img = cropImage(img, getCropArea(img, cL, cT, cH, cW));
			}
			else
			{
				img = cropImage(img, getCropArea(img, 0.0, 0.0, 100.0, 100.0));
			}
			return img;
		}

		/// <summary>
		/// Disposes the source bitmap, so callers must use only the returned clone, which keeps the
		/// source's resolution.
		/// </summary>
		private static System.Drawing.Bitmap cropImage(System.Drawing.Bitmap bmpImage, System.Drawing.Rectangle cropArea)
		{
			System.Drawing.Bitmap bitmap = bmpImage.Clone(cropArea, bmpImage.PixelFormat);
			bitmap.SetResolution(bmpImage.HorizontalResolution, bmpImage.VerticalResolution);
			bmpImage.Dispose();
			return bitmap;
		}

		/// <summary>
		/// Takes height before width, so callers pass cH ahead of cW. Only overflow past the right
		/// and bottom edges is clamped: at 1000 wide with CropL 0.3 and CropW 0.8, x is 300, width
		/// 800 would end at 1100, so the width becomes 700.
		/// </summary>
		private System.Drawing.Rectangle getCropArea(System.Drawing.Image iSrc, double CropL, double CropT, double CropH, double CropW)
		{
			double num = iSrc.Width;
			double num2 = iSrc.Height;
			int num3 = (int)(CropL * num);
			int num4 = (int)(CropT * num2);
			int num5 = (int)(CropW * num);
			int num6 = (int)(CropH * num2);
			if ((double)(num3 + num5) > num)
			{
				num5 = (int)num - num3;
			}
			if ((double)(num4 + num6) > num2)
			{
				num6 = (int)num2 - num4;
			}
			return new System.Drawing.Rectangle(num3, num4, num5, num6);
		}

		/// <summary>
		/// Draws the image rotated by angle degrees onto a canvas the size of its bounding box,
		/// then clones a centered region of the original size. Corners that rotate outside that
		/// region are cut off and the uncovered area stays transparent.
		/// </summary>
		private static System.Drawing.Bitmap rotateImageAngel(System.Drawing.Bitmap image, float angle)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			double width = image.Width;
			double height = image.Height;
			// Negative angles are brought into range by adding full turns, so -90 is handled as
			// 270.
			double num = (double)angle * Math.PI / 180.0;
			while (num < 0.0)
			{
				num += Math.PI * 2.0;
			}
			double num3;
			double num4;
			double num5;
			double num6;
			// Bounding box projections. At 30 degrees on 400x300: cos 0.866 and sin 0.5 give num3
			// 346.4, num4 200, num5 259.8 and num6 150, so the canvas is 497 x 460 after rounding
			// up.
			if ((num >= 0.0 && num < Math.PI / 2.0) || (num >= Math.PI && num < Math.PI * 3.0 / 2.0))
			{
				num3 = Math.Abs(Math.Cos(num)) * width;
				num4 = Math.Abs(Math.Sin(num)) * width;
				num5 = Math.Abs(Math.Cos(num)) * height;
				num6 = Math.Abs(Math.Sin(num)) * height;
			}
			else
			{
				num3 = Math.Abs(Math.Sin(num)) * height;
				num4 = Math.Abs(Math.Cos(num)) * height;
				num5 = Math.Abs(Math.Sin(num)) * width;
				num6 = Math.Abs(Math.Cos(num)) * width;
			}
			// DrawImage maps the source's upper-left, upper-right and lower-left corners onto the
			// three points picked per quadrant; for the 30-degree case they are (150,0), (497,200)
			// and (0,259).
			double num11 = num3 + num6;
			double num2 = num5 + num4;
			int width2 = (int)Math.Ceiling(num11);
			int height2 = (int)Math.Ceiling(num2);
			System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width2, height2);
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
			{
				System.Drawing.Point[] destPoints;
				if (num >= 0.0 && num < Math.PI / 2.0)
				{
					destPoints = new System.Drawing.Point[3]
					{
						new System.Drawing.Point((int)num6, 0),
						new System.Drawing.Point(width2, (int)num4),
						new System.Drawing.Point(0, (int)num5)
					};
				}
				else if (num >= Math.PI / 2.0 && num < Math.PI)
				{
					destPoints = new System.Drawing.Point[3]
					{
						new System.Drawing.Point(width2, (int)num4),
						new System.Drawing.Point((int)num3, height2),
						new System.Drawing.Point((int)num6, 0)
					};
				}
				else if (num >= Math.PI && num < Math.PI * 3.0 / 2.0)
				{
					destPoints = new System.Drawing.Point[3]
					{
						new System.Drawing.Point((int)num3, height2),
						new System.Drawing.Point(0, (int)num5),
						new System.Drawing.Point(width2, (int)num4)
					};
				}
				else
				{
					destPoints = new System.Drawing.Point[3]
					{
						new System.Drawing.Point(0, (int)num5),
						new System.Drawing.Point((int)num6, 0),
						new System.Drawing.Point((int)num3, height2)
					};
				}
				graphics.DrawImage(image, destPoints);
			}
			// The clone is centered by integer division: for 497 x 460 and a 400 x 300 source it
			// starts at (48, 80).
			return bitmap.Clone(new RectangleF((bitmap.Width - image.Width) / 2, (bitmap.Height - image.Height) / 2, image.Width, image.Height), System.Drawing.Imaging.PixelFormat.Undefined);
		}

		/// <summary>
		/// Returns the background path of the first product, in package and then product order,
		/// that has no nodes or whose first node shows this image and has a background with a
		/// non-empty path. Returns null when the subject has no order or no such product.
		/// </summary>
		public string GetOrderedBackground(bool preferDigitalProduct = false)
		{
			string result = null;
			if (Subject.SubjectOrder != null)
			{
				foreach (OrderPackage orderPackage in Subject.SubjectOrder.OrderPackages)
				{
					foreach (OrderProduct orderProduct in orderPackage.OrderProducts)
					{
						if (orderProduct.OrderProductNodes.Count <= 0 || orderProduct.OrderProductNodes[0].SubjectImage == this)
						{
							if (result == null && orderProduct.GreenScreenBackgroundObject != null && !string.IsNullOrEmpty(orderProduct.GreenScreenBackgroundObject.FullPath))
							{
								result = orderProduct.GreenScreenBackgroundObject.FullPath;
							}
							if (preferDigitalProduct && orderProduct.ProductPackageComposition.IsDigitalProduct && orderProduct.GreenScreenBackgroundObject != null && !string.IsNullOrEmpty(orderProduct.GreenScreenBackgroundObject.FullPath))
							{
								return orderProduct.GreenScreenBackgroundObject.FullPath;
							}
							if (result != null)
							{
								return result;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Creates the shared empty changing-args instance, the class logger and the render lock
		/// before any instance can use them.
		/// </summary>
		static SubjectImage()
		{
			emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
			logger = LogManager.GetCurrentClassLogger();
			_renderGreenScreenLock = new object();
		}
	}
}
