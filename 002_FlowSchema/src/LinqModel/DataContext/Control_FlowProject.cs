/*
 * Maps one row of the control_FlowProject table onto a LINQ to SQL entity, with one property per
 * column, each backed by the private field named in its ColumnAttribute Storage setting. When LINQ
 * to SQL loads a row it writes those fields directly, so loading raises no events. When code
 * assigns a property, the setter does nothing if the value is unchanged; otherwise it calls
 * SendPropertyChanging, stores the value, then calls SendPropertyChanged with the property name.
 * Those two events are how change tracking and data binding learn of edits, and rows are
 * identified by FlowProjectGuid, not FlowProjectID.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Every property below with a ColumnAttribute maps to the column of the same name, since none
	/// of those attributes gives a Name. Implementing INotifyPropertyChanging lets LINQ to SQL wait
	/// for the first PropertyChanging event before it copies an object's original values, instead
	/// of keeping a copy of every loaded row.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="control_FlowProject")]
	public class Control_FlowProject : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One static instance is reused for every PropertyChanging event on every object of this
		/// class, so a change allocates no event args. Its property name is empty, so listeners
		/// learn only that some property is about to change; PropertyChanged still carries the real
		/// name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Plain integer column, not the key, so it takes no part in object identity: two objects
		/// with the same FlowProjectID but different FlowProjectGuid values are separate rows to
		/// LINQ to SQL.
		/// </summary>
		private int _FlowProjectID;

		private System.Guid _FlowProjectGuid;

		private System.Nullable<int> _FlowProjectTemplateID;
		
		private System.Nullable<int> _StudioID;
		
		private int _OwnerUserID;

		private int _OrganizationID;
		
		private string _FlowProjectName;
		
		private int _FlowProjectType;
		
		private string _FlowProjectDesc;
		
		private System.Nullable<int> _NordaTiaCatalogPk;
		
		private int _ImageFormatTypeID;
		
		private string _ImageFormatSeparatorChar;

		private string _ImageFormatField1;

		private string _ImageFormatField2;

		private string _ImageFormatField3;

		private string _Comments;
		
		/// <summary>
		/// Holds DateTime.MinValue until set, and SQL Server's DateTime type begins in 1753, so
		/// this NOT NULL column must be assigned before the object is inserted.
		/// </summary>
		private System.DateTime _DateCreated;
		
		private System.Nullable<System.DateTime> _DateModified;

		private string _FlowVersion;

		private string _FlowMasterDBVersion;

		private string _FlowProjectTemplateVersion;
		
		private System.Nullable<System.Guid> _FlowProjectTemplateGuid;
		
		private string _FlowProjectTemplateShortDescription;
		
		private System.Nullable<bool> _IsGreenScreen;
		
		private System.Nullable<int> _ShippingMethod;
		
		private string _DefaultGreenScreenBackground;
		
		private System.Nullable<System.DateTime> _DueDate;
		
		private string _PrincipalName;
		
		private string _ProjectType;
		
		private string _PayableTo;
		
		private string _GroupImageFlags;
		
		/// <summary>
		/// Non-nullable bool for a Bit NOT NULL column, so it starts false and is written as false
		/// on insert unless set; compare IsGreenScreen, which can also be null.
		/// </summary>
		private bool _SyncWithSydevex;
		
		private string _SydevexProjectID;
		
		private string _SydevexAlbumID;
		
		private string _FlowCatalogGuid;
		
		private bool _CompletedPreCheck;
		
		private int _MaxImagesWithNoType;
		
		private string _SalesTax;
		
		private string _SYDEVEXGalleryID;

		/// <summary>
		/// This and OrganizationName are ordinary columns of this table, not a mapped association,
		/// and nothing in this class keeps them in step with the Control_Organization row.
		/// </summary>
		private System.Nullable<System.Guid> _OrganizationGuid;

		private string _OrganizationName;

		/// <summary>
		/// Assigns nothing, so every field starts at its type default (zero, false, null,
		/// DateTime.MinValue) and no events fire until a setter runs.
		/// </summary>
		public Control_FlowProject() {
		}
		
		/// <summary>
		/// Neither IsDbGenerated nor IsPrimaryKey is set, so LINQ to SQL sends whatever value the
		/// object holds in the INSERT, 0 if never assigned, and reads nothing back afterwards.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectID", DbType="Int NOT NULL")]
		public int FlowProjectID
		{
			get
			{
				return this._FlowProjectID;
			}
			set
			{
				// Assigning the value already held returns without raising either event, so this
				// property does not mark the object modified. Every setter in the class follows
				// this same guard, notify, store, notify pattern.
				if ((this._FlowProjectID != value))
				{
					// PropertyChanging must fire before the field is overwritten: on an object's
					// first change the tracker snapshots original values in response to this
					// event, so raising it after the assignment would record the new value as
					// original and the UPDATE could leave the column out.
					this.SendPropertyChanging();
					this._FlowProjectID = value;
					// The string must match the property name exactly, or bindings and listeners
					// that filter on the name will ignore the notification.
					this.SendPropertyChanged("FlowProjectID");
				}
			}
		}
		
		/// <summary>
		/// IsPrimaryKey makes this Guid the object's identity, used by LINQ to SQL's identity cache
		/// and in the WHERE clause of UPDATE and DELETE. LINQ to SQL does not allow the key of an
		/// object it already tracks to change, so set this before the object is attached or
		/// inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectGuid", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid FlowProjectGuid
		{
			get
			{
				return this._FlowProjectGuid;
			}
			set
			{
				if ((this._FlowProjectGuid != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectGuid = value;
					this.SendPropertyChanged("FlowProjectGuid");
				}
			}
		}
		
		/// <summary>
		/// Comparing Nullable&lt;int&gt; values is lifted: null against null is equal and raises
		/// nothing, while null against 0 counts as a change, so setting 0 on a row whose column is
		/// NULL marks it modified and writes 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectTemplateID", DbType="Int")]
		public System.Nullable<int> FlowProjectTemplateID
		{
			get
			{
				return this._FlowProjectTemplateID;
			}
			set
			{
				if ((this._FlowProjectTemplateID != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectTemplateID = value;
					this.SendPropertyChanged("FlowProjectTemplateID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StudioID", DbType="Int")]
		public System.Nullable<int> StudioID
		{
			get
			{
				return this._StudioID;
			}
			set
			{
				if ((this._StudioID != value))
				{
					this.SendPropertyChanging();
					this._StudioID = value;
					this.SendPropertyChanged("StudioID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OwnerUserID", DbType="Int NOT NULL")]
		public int OwnerUserID
		{
			get
			{
				return this._OwnerUserID;
			}
			set
			{
				if ((this._OwnerUserID != value))
				{
					this.SendPropertyChanging();
					this._OwnerUserID = value;
					this.SendPropertyChanged("OwnerUserID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrganizationID", DbType = "Int NOT NULL")]
		public int OrganizationID
		{
			get
			{
				return this._OrganizationID;
			}
			set
			{
				if ((this._OrganizationID != value))
				{
					this.SendPropertyChanging();
					this._OrganizationID = value;
					this.SendPropertyChanged("OrganizationID");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false tells LINQ to SQL the column holds no NULL, but the setter accepts null
		/// like any other string, and the 64-character limit is not checked in this class either.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectName", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string FlowProjectName
		{
			get
			{
				return this._FlowProjectName;
			}
			set
			{
				// String != compares contents ordinally and case-sensitively: changing "Spring" to
				// "spring" raises both events, assigning an equal string from a different instance
				// raises none, and null and the empty string count as different.
				if ((this._FlowProjectName != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectName = value;
					this.SendPropertyChanged("FlowProjectName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectType", DbType="Int NOT NULL")]
		public int FlowProjectType
		{
			get
			{
				return this._FlowProjectType;
			}
			set
			{
				if ((this._FlowProjectType != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectType = value;
					this.SendPropertyChanged("FlowProjectType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectDesc", DbType="NVarChar(256)")]
		public string FlowProjectDesc
		{
			get
			{
				return this._FlowProjectDesc;
			}
			set
			{
				if ((this._FlowProjectDesc != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectDesc = value;
					this.SendPropertyChanged("FlowProjectDesc");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogPk", DbType="Int")]
		public System.Nullable<int> NordaTiaCatalogPk
		{
			get
			{
				return this._NordaTiaCatalogPk;
			}
			set
			{
				if ((this._NordaTiaCatalogPk != value))
				{
					this.SendPropertyChanging();
					this._NordaTiaCatalogPk = value;
					this.SendPropertyChanged("NordaTiaCatalogPk");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageFormatTypeID", DbType="Int NOT NULL")]
		public int ImageFormatTypeID
		{
			get
			{
				return this._ImageFormatTypeID;
			}
			set
			{
				if ((this._ImageFormatTypeID != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatTypeID = value;
					this.SendPropertyChanged("ImageFormatTypeID");
				}
			}
		}
		
		/// <summary>
		/// NChar(2) is fixed-length, so SQL Server pads shorter values with spaces: a separator "_"
		/// comes back as "_ " on the next load, and assigning "_" again then counts as a change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageFormatSeparatorChar", DbType="NChar(2)")]
		public string ImageFormatSeparatorChar
		{
			get
			{
				return this._ImageFormatSeparatorChar;
			}
			set
			{
				if ((this._ImageFormatSeparatorChar != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatSeparatorChar = value;
					this.SendPropertyChanged("ImageFormatSeparatorChar");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageFormatField1", DbType="NVarChar(64)")]
		public string ImageFormatField1
		{
			get
			{
				return this._ImageFormatField1;
			}
			set
			{
				if ((this._ImageFormatField1 != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatField1 = value;
					this.SendPropertyChanged("ImageFormatField1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageFormatField2", DbType="NVarChar(64)")]
		public string ImageFormatField2
		{
			get
			{
				return this._ImageFormatField2;
			}
			set
			{
				if ((this._ImageFormatField2 != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatField2 = value;
					this.SendPropertyChanged("ImageFormatField2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageFormatField3", DbType="NVarChar(64)")]
		public string ImageFormatField3
		{
			get
			{
				return this._ImageFormatField3;
			}
			set
			{
				if ((this._ImageFormatField3 != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatField3 = value;
					this.SendPropertyChanged("ImageFormatField3");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Comments", DbType="NVarChar(1024)")]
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
					this.SendPropertyChanging();
					this._Comments = value;
					this.SendPropertyChanged("Comments");
				}
			}
		}
		
		/// <summary>
		/// DateTime != compares ticks only and ignores Kind, so assigning a value with the same
		/// ticks but a different Kind counts as no change, and the Kind already held is kept.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated", DbType="DateTime NOT NULL")]
		public System.DateTime DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		/// <summary>
		/// Null maps to SQL NULL, and a null-to-null assignment is ignored; when both sides have a
		/// value, the same tick-only comparison as DateCreated applies.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateModified", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateModified
		{
			get
			{
				return this._DateModified;
			}
			set
			{
				if ((this._DateModified != value))
				{
					this.SendPropertyChanging();
					this._DateModified = value;
					this.SendPropertyChanged("DateModified");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowVersion", DbType="NVarChar(16)")]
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
					this.SendPropertyChanging();
					this._FlowVersion = value;
					this.SendPropertyChanged("FlowVersion");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowMasterDBVersion", DbType="NVarChar(16)")]
		public string FlowMasterDBVersion
		{
			get
			{
				return this._FlowMasterDBVersion;
			}
			set
			{
				if ((this._FlowMasterDBVersion != value))
				{
					this.SendPropertyChanging();
					this._FlowMasterDBVersion = value;
					this.SendPropertyChanged("FlowMasterDBVersion");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectTemplateVersion", DbType="NVarChar(16)")]
		public string FlowProjectTemplateVersion
		{
			get
			{
				return this._FlowProjectTemplateVersion;
			}
			set
			{
				if ((this._FlowProjectTemplateVersion != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectTemplateVersion = value;
					this.SendPropertyChanged("FlowProjectTemplateVersion");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectTemplateGuid", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> FlowProjectTemplateGuid
		{
			get
			{
				return this._FlowProjectTemplateGuid;
			}
			set
			{
				if ((this._FlowProjectTemplateGuid != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectTemplateGuid = value;
					this.SendPropertyChanged("FlowProjectTemplateGuid");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectTemplateShortDescription", DbType="NVarChar(50)")]
		public string FlowProjectTemplateShortDescription
		{
			get
			{
				return this._FlowProjectTemplateShortDescription;
			}
			set
			{
				if ((this._FlowProjectTemplateShortDescription != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectTemplateShortDescription = value;
					this.SendPropertyChanged("FlowProjectTemplateShortDescription");
				}
			}
		}
		
		/// <summary>
		/// Nullable&lt;bool&gt; gives a nullable Bit column three states, and null, false and true
		/// are each distinct to the guard, so going from null to false is a change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsGreenScreen", DbType="Bit")]
		public System.Nullable<bool> IsGreenScreen
		{
			get
			{
				return this._IsGreenScreen;
			}
			set
			{
				if ((this._IsGreenScreen != value))
				{
					this.SendPropertyChanging();
					this._IsGreenScreen = value;
					this.SendPropertyChanged("IsGreenScreen");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingMethod", DbType="Int")]
		public System.Nullable<int> ShippingMethod
		{
			get
			{
				return this._ShippingMethod;
			}
			set
			{
				if ((this._ShippingMethod != value))
				{
					this.SendPropertyChanging();
					this._ShippingMethod = value;
					this.SendPropertyChanged("ShippingMethod");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DefaultGreenScreenBackground", DbType="NVarChar(256)")]
		public string DefaultGreenScreenBackground
		{
			get
			{
				return this._DefaultGreenScreenBackground;
			}
			set
			{
				if ((this._DefaultGreenScreenBackground != value))
				{
					this.SendPropertyChanging();
					this._DefaultGreenScreenBackground = value;
					this.SendPropertyChanged("DefaultGreenScreenBackground");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DueDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> DueDate
		{
			get
			{
				return this._DueDate;
			}
			set
			{
				if ((this._DueDate != value))
				{
					this.SendPropertyChanging();
					this._DueDate = value;
					this.SendPropertyChanged("DueDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrincipalName", DbType="NVarChar(128)")]
		public string PrincipalName
		{
			get
			{
				return this._PrincipalName;
			}
			set
			{
				if ((this._PrincipalName != value))
				{
					this.SendPropertyChanging();
					this._PrincipalName = value;
					this.SendPropertyChanged("PrincipalName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectType", DbType="NVarChar(128)")]
		public string ProjectType
		{
			get
			{
				return this._ProjectType;
			}
			set
			{
				if ((this._ProjectType != value))
				{
					this.SendPropertyChanging();
					this._ProjectType = value;
					this.SendPropertyChanged("ProjectType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PayableTo", DbType="NVarChar(128)")]
		public string PayableTo
		{
			get
			{
				return this._PayableTo;
			}
			set
			{
				if ((this._PayableTo != value))
				{
					this.SendPropertyChanging();
					this._PayableTo = value;
					this.SendPropertyChanged("PayableTo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupImageFlags", DbType="NVarChar(512)")]
		public string GroupImageFlags
		{
			get
			{
				return this._GroupImageFlags;
			}
			set
			{
				if ((this._GroupImageFlags != value))
				{
					this.SendPropertyChanging();
					this._GroupImageFlags = value;
					this.SendPropertyChanged("GroupImageFlags");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SyncWithSydevex", DbType="Bit NOT NULL")]
		public bool SyncWithSydevex
		{
			get
			{
				return this._SyncWithSydevex;
			}
			set
			{
				if ((this._SyncWithSydevex != value))
				{
					this.SendPropertyChanging();
					this._SyncWithSydevex = value;
					this.SendPropertyChanged("SyncWithSydevex");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SydevexProjectID", DbType="NVarChar(128)")]
		public string SydevexProjectID
		{
			get
			{
				return this._SydevexProjectID;
			}
			set
			{
				if ((this._SydevexProjectID != value))
				{
					this.SendPropertyChanging();
					this._SydevexProjectID = value;
					this.SendPropertyChanged("SydevexProjectID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SydevexAlbumID", DbType="NVarChar(128)")]
		public string SydevexAlbumID
		{
			get
			{
				return this._SydevexAlbumID;
			}
			set
			{
				if ((this._SydevexAlbumID != value))
				{
					this.SendPropertyChanging();
					this._SydevexAlbumID = value;
					this.SendPropertyChanged("SydevexAlbumID");
				}
			}
		}
		
		/// <summary>
		/// Held as text in an NVarChar(128) column rather than as a Guid, so the guard compares
		/// characters: the same Guid written in upper case and then lower case counts as a change,
		/// and nothing here checks that the text is a valid Guid.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowCatalogGuid", DbType="NVarChar(128)")]
		public string FlowCatalogGuid
		{
			get
			{
				return this._FlowCatalogGuid;
			}
			set
			{
				if ((this._FlowCatalogGuid != value))
				{
					this.SendPropertyChanging();
					this._FlowCatalogGuid = value;
					this.SendPropertyChanged("FlowCatalogGuid");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompletedPreCheck", DbType="Bit NOT NULL")]
		public bool CompletedPreCheck
		{
			get
			{
				return this._CompletedPreCheck;
			}
			set
			{
				if ((this._CompletedPreCheck != value))
				{
					this.SendPropertyChanging();
					this._CompletedPreCheck = value;
					this.SendPropertyChanged("CompletedPreCheck");
				}
			}
		}
		
		/// <summary>
		/// Int NOT NULL with no default assigned here, so a new object inserts 0 unless set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxImagesWithNoType", DbType="Int NOT NULL")]
		public int MaxImagesWithNoType
		{
			get
			{
				return this._MaxImagesWithNoType;
			}
			set
			{
				if ((this._MaxImagesWithNoType != value))
				{
					this.SendPropertyChanging();
					this._MaxImagesWithNoType = value;
					this.SendPropertyChanged("MaxImagesWithNoType");
				}
			}
		}
		
		/// <summary>
		/// Stored as text, not a number; this class does no parsing or range check and does not
		/// enforce the NVarChar(64) length.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SalesTax", DbType="NVarChar(64)")]
		public string SalesTax
		{
			get
			{
				return this._SalesTax;
			}
			set
			{
				if ((this._SalesTax != value))
				{
					this.SendPropertyChanging();
					this._SalesTax = value;
					this.SendPropertyChanged("SalesTax");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SYDEVEXGalleryID", DbType="NVarChar(128)")]
		public string SYDEVEXGalleryID
		{
			get
			{
				return this._SYDEVEXGalleryID;
			}
			set
			{
				if ((this._SYDEVEXGalleryID != value))
				{
					this.SendPropertyChanging();
					this._SYDEVEXGalleryID = value;
					this.SendPropertyChanged("SYDEVEXGalleryID");
				}
			}
		}

		/// <summary>
		/// Nullable here, while Control_Organization keys on a non-nullable Guid, so a project may
		/// hold null; Nullable&lt;Guid&gt; comparison is lifted the same way as the nullable ints.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrganizationGuid", DbType = "UniqueIdentifier")]
		public System.Nullable<System.Guid> OrganizationGuid
		{
			get
			{
				return this._OrganizationGuid;
			}
			set
			{
				if ((this._OrganizationGuid != value))
				{
					this.SendPropertyChanging();
					this._OrganizationGuid = value;
					this.SendPropertyChanged("OrganizationGuid");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrganizationName", DbType = "NVarChar(128)")]
		public string OrganizationName
		{
			get
			{
				return this._OrganizationName;
			}
			set
			{
				if ((this._OrganizationName != value))
				{
					this.SendPropertyChanging();
					this._OrganizationName = value;
					this.SendPropertyChanged("OrganizationName");
				}
			}
		}

		/// <summary>
		/// LINQ to SQL attaches a handler to PropertyChanging on objects it tracks; an object
		/// created with new and not yet attached has no subscribers, so its setters only assign.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a subclass can extend the pre-change notification; within this class it is
		/// called only from setters, and only when the value differs.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			// With no subscriber the event field is null, and invoking it would throw
			// NullReferenceException.
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing event, a new PropertyChangedEventArgs is allocated on each call
		/// because each one carries its own property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
