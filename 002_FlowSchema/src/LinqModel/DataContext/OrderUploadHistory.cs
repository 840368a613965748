/*
 * Maps a row of the OrderUploadHistory table for LINQ to SQL, recording one upload or export with
 * order ids, project name and guid text, machine name, program version, counts, dates, kind flags,
 * an upload type string and comments. The column properties share one setter sequence: skip if
 * equal, before-hook, PropertyChanging, field write, PropertyChanged, after-hook. Four read-only
 * properties carry no Column attribute and are not stored. They classify the row from
 * IsImageMatchExport, IsRemoteImageServiceUpload, IsImageUpload and LabOrderId, and IconImagePath
 * and UploadTypeA turn that classification into a picture path and a label by checking the flags
 * in a fixed precedence.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
    [Table]
	public partial class OrderUploadHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared across instances; the empty property name tells listeners the entity as a whole
		/// is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Backing fields named in each Column's Storage setting; LINQ to SQL writes them directly
		/// when loading a row, so loading runs no setters and raises no change events.
		/// </summary>
		private int _OrderUploadHistoryID;
		private string _LabOrderId;
		private string _IQOrderId;
		private string _ProjectName;
		private string _ProjectGuid;
		private string _ComputerName;
		private string _FlowVersion;
		/// <summary>
		/// Only this kind flag is nullable; the other three are NOT NULL bits that start false on a
		/// new object.
		/// </summary>
		private System.Nullable<bool> _IsImageMatchExport;
		private System.Nullable<int> _SubjectCount;
		private System.Nullable<int> _ImageCount;
		private System.Nullable<int> _PackageCount;
		private System.Nullable<System.DateTime> _CreateDate;
		private System.Nullable<System.DateTime> _UploadDate;
		private bool _IsRemoteImageServiceUpload;
		private bool _IsImageUpload;
		private string _UploadType;
		private bool _IsRedo;
		private string _Comments;

		public OrderUploadHistory()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Identity column: the database generates the value and AutoSync.OnInsert copies it back
		/// after insert, so unsaved objects report 0.
		/// </summary>
		[Column(Storage = "_OrderUploadHistoryID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int OrderUploadHistoryID
		{
			get
			{
				return this._OrderUploadHistoryID;
			}
			set
			{
				if ((this._OrderUploadHistoryID != value))
				{
					this.OnOrderUploadHistoryIDChanging(value);
					this.SendPropertyChanging();
					this._OrderUploadHistoryID = value;
					this.SendPropertyChanged("OrderUploadHistoryID");
					this.OnOrderUploadHistoryIDChanged();
				}
			}
		}
		
		/// <summary>
		/// Kept as text; the computed properties below treat null and the exact string "0" as
		/// having no lab order.
		/// </summary>
		[Column(Storage = "_LabOrderId", DbType = "NVarChar(100)")]
		public string LabOrderId
		{
			get
			{
				return this._LabOrderId;
			}
			set
			{
				if ((this._LabOrderId != value))
				{
					this.OnLabOrderIdChanging(value);
					this.SendPropertyChanging();
					this._LabOrderId = value;
					this.SendPropertyChanged("LabOrderId");
					this.OnLabOrderIdChanged();
				}
			}
		}
		
		[Column(Storage = "_IQOrderId", DbType = "NVarChar(100)")]
		public string IQOrderId
		{
			get
			{
				return this._IQOrderId;
			}
			set
			{
				if ((this._IQOrderId != value))
				{
					this.OnIQOrderIdChanging(value);
					this.SendPropertyChanging();
					this._IQOrderId = value;
					this.SendPropertyChanged("IQOrderId");
					this.OnIQOrderIdChanged();
				}
			}
		}
		
		[Column(Storage = "_ProjectName", DbType = "NVarChar(100)")]
		public string ProjectName
		{
			get
			{
				return this._ProjectName;
			}
			set
			{
				if ((this._ProjectName != value))
				{
					this.OnProjectNameChanging(value);
					this.SendPropertyChanging();
					this._ProjectName = value;
					this.SendPropertyChanged("ProjectName");
					this.OnProjectNameChanged();
				}
			}
		}
		
		[Column(Storage = "_ProjectGuid", DbType = "NVarChar(100)")]
		public string ProjectGuid
		{
			get
			{
				return this._ProjectGuid;
			}
			set
			{
				if ((this._ProjectGuid != value))
				{
					this.OnProjectGuidChanging(value);
					this.SendPropertyChanging();
					this._ProjectGuid = value;
					this.SendPropertyChanged("ProjectGuid");
					this.OnProjectGuidChanged();
				}
			}
		}
		
		[Column(Storage = "_ComputerName", DbType = "NVarChar(100)")]
		public string ComputerName
		{
			get
			{
				return this._ComputerName;
			}
			set
			{
				if ((this._ComputerName != value))
				{
					this.OnComputerNameChanging(value);
					this.SendPropertyChanging();
					this._ComputerName = value;
					this.SendPropertyChanged("ComputerName");
					this.OnComputerNameChanged();
				}
			}
		}
		
		[Column(Storage = "_FlowVersion", DbType = "NVarChar(100)")]
		public string FlowVersion
		{
			get
			{
				return this._FlowVersion;
			}
			set
			{
				if ((this._FlowVersion != value))
				{
					this.OnFlowVersionChanging(value);
					this.SendPropertyChanging();
					this._FlowVersion = value;
					this.SendPropertyChanged("FlowVersion");
					this.OnFlowVersionChanged();
				}
			}
		}
		
		[Column(Storage = "_IsImageMatchExport", DbType = "Bit")]
		public System.Nullable<bool> IsImageMatchExport
		{
			get
			{
				return this._IsImageMatchExport;
			}
			set
			{
				if ((this._IsImageMatchExport != value))
				{
					this.OnIsImageMatchExportChanging(value);
					this.SendPropertyChanging();
					this._IsImageMatchExport = value;
					this.SendPropertyChanged("IsImageMatchExport");
					this.OnIsImageMatchExportChanged();
				}
			}
		}
		
		[Column(Storage = "_SubjectCount", DbType = "Int")]
		public System.Nullable<int> SubjectCount
		{
			get
			{
				return this._SubjectCount;
			}
			set
			{
				if ((this._SubjectCount != value))
				{
					this.OnSubjectCountChanging(value);
					this.SendPropertyChanging();
					this._SubjectCount = value;
					this.SendPropertyChanged("SubjectCount");
					this.OnSubjectCountChanged();
				}
			}
		}
		
		[Column(Storage = "_ImageCount", DbType = "Int")]
		public System.Nullable<int> ImageCount
		{
			get
			{
				return this._ImageCount;
			}
			set
			{
				if ((this._ImageCount != value))
				{
					this.OnImageCountChanging(value);
					this.SendPropertyChanging();
					this._ImageCount = value;
					this.SendPropertyChanged("ImageCount");
					this.OnImageCountChanged();
				}
			}
		}
		
		[Column(Storage = "_PackageCount", DbType = "Int")]
		public System.Nullable<int> PackageCount
		{
			get
			{
				return this._PackageCount;
			}
			set
			{
				if ((this._PackageCount != value))
				{
					this.OnPackageCountChanging(value);
					this.SendPropertyChanging();
					this._PackageCount = value;
					this.SendPropertyChanged("PackageCount");
					this.OnPackageCountChanged();
				}
			}
		}
		
		[Column(Storage = "_CreateDate", DbType = "DateTime")]
		public System.Nullable<System.DateTime> CreateDate
		{
			get
			{
				return this._CreateDate;
			}
			set
			{
				if ((this._CreateDate != value))
				{
					this.OnCreateDateChanging(value);
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
					this.OnCreateDateChanged();
				}
			}
		}
		
		[Column(Storage = "_UploadDate", DbType = "DateTime")]
		public System.Nullable<System.DateTime> UploadDate
		{
			get
			{
				return this._UploadDate;
			}
			set
			{
				if ((this._UploadDate != value))
				{
					this.OnUploadDateChanging(value);
					this.SendPropertyChanging();
					this._UploadDate = value;
					this.SendPropertyChanged("UploadDate");
					this.OnUploadDateChanged();
				}
			}
		}
		
		[Column(Storage = "_IsRemoteImageServiceUpload", DbType = "Bit NOT NULL")]
		public bool IsRemoteImageServiceUpload
		{
			get
			{
				return this._IsRemoteImageServiceUpload;
			}
			set
			{
				if ((this._IsRemoteImageServiceUpload != value))
				{
					this.OnIsRemoteImageServiceUploadChanging(value);
					this.SendPropertyChanging();
					this._IsRemoteImageServiceUpload = value;
					this.SendPropertyChanged("IsRemoteImageServiceUpload");
					this.OnIsRemoteImageServiceUploadChanged();
				}
			}
		}
		
		[Column(Storage = "_IsImageUpload", DbType = "Bit NOT NULL")]
		public bool IsImageUpload
		{
			get
			{
				return this._IsImageUpload;
			}
			set
			{
				if ((this._IsImageUpload != value))
				{
					this.OnIsImageUploadChanging(value);
					this.SendPropertyChanging();
					this._IsImageUpload = value;
					this.SendPropertyChanged("IsImageUpload");
					this.OnIsImageUploadChanged();
				}
			}
		}
		
		/// <summary>
		/// Stored label for the upload kind, separate from the computed UploadTypeA; nothing in
		/// this class keeps the two in step.
		/// </summary>
		[Column(Storage = "_UploadType", DbType = "NVarChar(64)")]
		public string UploadType
		{
			get
			{
				return this._UploadType;
			}
			set
			{
				if ((this._UploadType != value))
				{
					this.OnUploadTypeChanging(value);
					this.SendPropertyChanging();
					this._UploadType = value;
					this.SendPropertyChanged("UploadType");
					this.OnUploadTypeChanged();
				}
			}
		}
		
		[Column(Storage = "_IsRedo", DbType = "Bit NOT NULL")]
		public bool IsRedo
		{
			get
			{
				return this._IsRedo;
			}
			set
			{
				if ((this._IsRedo != value))
				{
					this.OnIsRedoChanging(value);
					this.SendPropertyChanging();
					this._IsRedo = value;
					this.SendPropertyChanged("IsRedo");
					this.OnIsRedoChanged();
				}
			}
		}
		
		[Column(Storage = "_Comments", DbType = "NVarChar(1024)")]
		public string Comments
		{
			get
			{
				return this._Comments;
			}
			set
			{
				if ((this._Comments != value))
				{
					this.OnCommentsChanging(value);
					this.SendPropertyChanging();
					this._Comments = value;
					this.SendPropertyChanged("Comments");
					this.OnCommentsChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// Reading the event into a local keeps the null test and the call on one delegate even
			// if a handler unsubscribes between them.
			PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			// Allocated per call since each args object names the changed property, which lets
			// bound views update only that value.
			PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region Extensibility Method Declarations

        /// <summary>
        /// Partial hooks called by the constructor and setters; they have no effect unless another
        /// part of the class implements them.
        /// </summary>
        partial void OnCreated();
		partial void OnOrderUploadHistoryIDChanging(int value);
		partial void OnOrderUploadHistoryIDChanged();
		partial void OnLabOrderIdChanging(string value);
		partial void OnLabOrderIdChanged();
		partial void OnIQOrderIdChanging(string value);
		partial void OnIQOrderIdChanged();
		partial void OnProjectNameChanging(string value);
		partial void OnProjectNameChanged();
		partial void OnProjectGuidChanging(string value);
		partial void OnProjectGuidChanged();
		partial void OnComputerNameChanging(string value);
		partial void OnComputerNameChanged();
		partial void OnFlowVersionChanging(string value);
		partial void OnFlowVersionChanged();
		partial void OnIsImageMatchExportChanging(System.Nullable<bool> value);
		partial void OnIsImageMatchExportChanged();
		partial void OnSubjectCountChanging(System.Nullable<int> value);
		partial void OnSubjectCountChanged();
		partial void OnImageCountChanging(System.Nullable<int> value);
		partial void OnImageCountChanged();
		partial void OnPackageCountChanging(System.Nullable<int> value);
		partial void OnPackageCountChanged();
		partial void OnCreateDateChanging(System.Nullable<System.DateTime> value);
		partial void OnCreateDateChanged();
		partial void OnUploadDateChanging(System.Nullable<System.DateTime> value);
		partial void OnUploadDateChanged();
		partial void OnIsRemoteImageServiceUploadChanging(bool value);
		partial void OnIsRemoteImageServiceUploadChanged();
		partial void OnIsImageUploadChanging(bool value);
		partial void OnIsImageUploadChanged();
		partial void OnUploadTypeChanging(string value);
		partial void OnUploadTypeChanged();
		partial void OnIsRedoChanging(bool value);
		partial void OnIsRedoChanged();
		partial void OnCommentsChanging(string value);
		partial void OnCommentsChanged();
        #endregion
        /// <summary>
        /// True only for a row with none of the three kind flags set and a LabOrderId that is null
        /// or "0". Example: IsImageMatchExport null, both bool flags false and LabOrderId "0" gives
        /// true; the same row with LabOrderId "A12" gives false.
        /// </summary>
        public bool IsProjectExport
        {
            get 
            {
                // Comparing the nullable IsImageMatchExport with == true makes null count as
                // false; any flag that is set rules the row out.
                if (this.IsImageMatchExport==true || this.IsRemoteImageServiceUpload == true || this.IsImageUpload == true)
                    return false;
                if (LabOrderId == null || LabOrderId == "0")
                    return true;
                return false;

            }
        }

        /// <summary>
        /// For rows with no kind flag set this is the exact complement of IsProjectExport, so
        /// exactly one of the two is true; once any flag is set, both are false.
        /// </summary>
        public bool IsLabOrder
        {
            get
            {
                if (this.IsImageMatchExport == true || this.IsRemoteImageServiceUpload == true || this.IsImageUpload == true)
                    return false;
                // The test is an exact string match, so only null and "0" are excluded; "00", for
                // instance, counts as a lab order.
                if (LabOrderId != null && LabOrderId != "0")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Picks an icon path relative to the current location, tested in this order: image-match
        /// export, project export, remote image service, and the cart icon for everything else. A
        /// row with only IsImageUpload set fails the first three tests and gets the cart icon, the
        /// same as a lab order.
        /// </summary>
        public string IconImagePath { 
            get {

                // Checked first, so a row with both IsImageMatchExport and
                // IsRemoteImageServiceUpload true shows the export icon.
                if (this.IsImageMatchExport == true)
                {
                    return " ..\\..\\Images\\export2.png";
                }
                else if (IsProjectExport)
                {
                    return " ..\\..\\Images\\package_export_48.png";
                }
                else if (this.IsRemoteImageServiceUpload)
                {
                    return " ..\\..\\Resources\\image_service_selected.png";
                }
                return " ..\\..\\Images\\shoppingcart_full_48.png";
            } 
        }

        /// <summary>
        /// Display label derived with the same precedence as IconImagePath plus a separate Image
        /// Upload branch, so it can differ from the stored UploadType column. Example:
        /// IsImageMatchExport null, IsImageUpload true and LabOrderId "A12" make IsProjectExport
        /// false, and the remote flag is false, so the result is "Image Upload".
        /// </summary>
        public string UploadTypeA {
            get
            {
                if (this.IsImageMatchExport == true)
                {
                    return "ImageMatch Export";
                }
                else if (IsProjectExport)
                {
                    return "Project Export";
                }
                else if (this.IsRemoteImageServiceUpload)
                {
                    return "Remote Image Service";
                }
                else if (this.IsImageUpload)
                {
                    return "Image Upload";
                }
                // Reached only when no flag is set and IsProjectExport is false, which by the
                // tests above means LabOrderId is neither null nor "0", so this branch matches
                // exactly the rows where IsLabOrder is true.
                return "Lab Order";
            }
        
        }
	}
}
