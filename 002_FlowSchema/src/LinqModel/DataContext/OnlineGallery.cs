/*
 * Maps one row of the OnlineGallery table to a LINQ to SQL entity holding a gallery's identifiers,
 * link, name, retouch and background settings, crop and group-image flags, shipping choice and
 * fee, and an optional link to a project Guid. Each setter skips equal values, and otherwise calls
 * the Changing hook, raises PropertyChanging, stores the field, raises PropertyChanged with the
 * property name, and calls the Changed hook. That order lets a listener see the old state before
 * the field moves. A second constructor fills in the project Guid and gallery name by going
 * through those same setters.
 */
#pragma warning disable 1591

namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OnlineGallery : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single shared instance with an empty name is used for every PropertyChanging event, so
		/// listeners are not told which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _OnlineGalleryID;
		
		private System.Nullable<System.Guid> _FlowProjectGuid;
		
		private string _GalleryID;
		
		private string _GalleryCode;
		
		private string _GalleryURL;
		
		private string _GalleryName;
		
		private string _RetouchOptionID;
		
		private string _GalleryBackgroundList;
		
		private System.Nullable<bool> _ApplyCrops;
		
		private System.Nullable<System.DateTime> _LastModifyDate;
		
		/// <summary>
		/// Plain bool because its column is NOT NULL; a new object starts as false until a value is
		/// set or loaded.
		/// </summary>
		private bool _IncludeGroupImages;
		
		private string _ShippingOption;
		
		/// <summary>
		/// Nullable int to match a nullable Int column; null means no fee is stored, which is
		/// different from a fee of 0.
		/// </summary>
		private System.Nullable<int> _ShippingFee;
		
		public OnlineGallery()
		{
			OnCreated();
		}

		/// <summary>
		/// The database assigns this identity key, and AutoSync.OnInsert writes it back after
		/// insert, so before submission it stays 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OnlineGalleryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OnlineGalleryID
		{
			get
			{
				return this._OnlineGalleryID;
			}
			set
			{
				if ((this._OnlineGalleryID != value))
				{
					this.OnOnlineGalleryIDChanging(value);
					this.SendPropertyChanging();
					this._OnlineGalleryID = value;
					this.SendPropertyChanged("OnlineGalleryID");
					this.OnOnlineGalleryIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectGuid", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> FlowProjectGuid
		{
			get
			{
				return this._FlowProjectGuid;
			}
			set
			{
				// Comparing a nullable Guid treats null to null as no change, so assigning null to
				// an unset project link raises no events.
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
		/// String comparison here is by value, so assigning an equal but different string instance
		/// raises nothing; the NVarChar length limits are enforced only by the database, not by
		/// this setter.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryID", DbType="NVarChar(50)")]
		public string GalleryID
		{
			get
			{
				return this._GalleryID;
			}
			set
			{
				if ((this._GalleryID != value))
				{
					this.OnGalleryIDChanging(value);
					this.SendPropertyChanging();
					this._GalleryID = value;
					this.SendPropertyChanged("GalleryID");
					this.OnGalleryIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryCode", DbType="NVarChar(50)")]
		public string GalleryCode
		{
			get
			{
				return this._GalleryCode;
			}
			set
			{
				if ((this._GalleryCode != value))
				{
					this.OnGalleryCodeChanging(value);
					this.SendPropertyChanging();
					this._GalleryCode = value;
					this.SendPropertyChanged("GalleryCode");
					this.OnGalleryCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryURL", DbType="NVarChar(256)")]
		public string GalleryURL
		{
			get
			{
				return this._GalleryURL;
			}
			set
			{
				if ((this._GalleryURL != value))
				{
					this.OnGalleryURLChanging(value);
					this.SendPropertyChanging();
					this._GalleryURL = value;
					this.SendPropertyChanged("GalleryURL");
					this.OnGalleryURLChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryName", DbType="NVarChar(256)")]
		public string GalleryName
		{
			get
			{
				return this._GalleryName;
			}
			set
			{
				if ((this._GalleryName != value))
				{
					this.OnGalleryNameChanging(value);
					this.SendPropertyChanging();
					this._GalleryName = value;
					this.SendPropertyChanged("GalleryName");
					this.OnGalleryNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RetouchOptionID", DbType="NVarChar(50)")]
		public string RetouchOptionID
		{
			get
			{
				return this._RetouchOptionID;
			}
			set
			{
				if ((this._RetouchOptionID != value))
				{
					this.OnRetouchOptionIDChanging(value);
					this.SendPropertyChanging();
					this._RetouchOptionID = value;
					this.SendPropertyChanged("RetouchOptionID");
					this.OnRetouchOptionIDChanged();
				}
			}
		}
		
		/// <summary>
		/// Stored as one string of up to 4000 characters; this class neither splits nor checks its
		/// contents.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryBackgroundList", DbType="NVarChar(4000)")]
		public string GalleryBackgroundList
		{
			get
			{
				return this._GalleryBackgroundList;
			}
			set
			{
				if ((this._GalleryBackgroundList != value))
				{
					this.OnGalleryBackgroundListChanging(value);
					this.SendPropertyChanging();
					this._GalleryBackgroundList = value;
					this.SendPropertyChanged("GalleryBackgroundList");
					this.OnGalleryBackgroundListChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable Bit: null, false and true are three distinct states, and switching from null to
		/// false counts as a change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyCrops", DbType="Bit")]
		public System.Nullable<bool> ApplyCrops
		{
			get
			{
				return this._ApplyCrops;
			}
			set
			{
				if ((this._ApplyCrops != value))
				{
					this.OnApplyCropsChanging(value);
					this.SendPropertyChanging();
					this._ApplyCrops = value;
					this.SendPropertyChanged("ApplyCrops");
					this.OnApplyCropsChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastModifyDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastModifyDate
		{
			get
			{
				return this._LastModifyDate;
			}
			set
			{
				if ((this._LastModifyDate != value))
				{
					this.OnLastModifyDateChanging(value);
					this.SendPropertyChanging();
					this._LastModifyDate = value;
					this.SendPropertyChanged("LastModifyDate");
					this.OnLastModifyDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IncludeGroupImages", DbType="Bit NOT NULL")]
		public bool IncludeGroupImages
		{
			get
			{
				return this._IncludeGroupImages;
			}
			set
			{
				if ((this._IncludeGroupImages != value))
				{
					this.OnIncludeGroupImagesChanging(value);
					this.SendPropertyChanging();
					this._IncludeGroupImages = value;
					this.SendPropertyChanged("IncludeGroupImages");
					this.OnIncludeGroupImagesChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingOption", DbType="NVarChar(32)")]
		public string ShippingOption
		{
			get
			{
				return this._ShippingOption;
			}
			set
			{
				if ((this._ShippingOption != value))
				{
					this.OnShippingOptionChanging(value);
					this.SendPropertyChanging();
					this._ShippingOption = value;
					this.SendPropertyChanged("ShippingOption");
					this.OnShippingOptionChanged();
				}
			}
		}
		
		/// <summary>
		/// The fee is stored as an integer with no unit or scale applied in this class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingFee", DbType="Int")]
		public System.Nullable<int> ShippingFee
		{
			get
			{
				return this._ShippingFee;
			}
			set
			{
				if ((this._ShippingFee != value))
				{
					this.OnShippingFeeChanging(value);
					this.SendPropertyChanging();
					this._ShippingFee = value;
					this.SendPropertyChanged("ShippingFee");
					this.OnShippingFeeChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sends the shared empty-name args only when at least one handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// A new PropertyChangedEventArgs is built on each call so the event carries the exact
		/// property name passed in.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Sets the project Guid and gallery name through their properties, so the per-property
		/// hooks run. No handler can be attached yet, so no events are actually raised. A Guid is
		/// never null, so FlowProjectGuid always changes from its initial null.
		/// </summary>
		public OnlineGallery(System.Guid flowProjectGuid, string galleryName)
		{
			this.FlowProjectGuid = flowProjectGuid;
			// If galleryName is null it equals the initial field value, so the setter skips its
			// hooks and the field stays null.
			GalleryName = galleryName;
		}

		#region Extensibility Method Definitions
		/// <summary>
		/// These hooks have no body here; unless another part of this partial class implements
		/// them, calls to them do nothing.
		/// </summary>
		partial void OnCreated();
		partial void OnOnlineGalleryIDChanging(int value);
		partial void OnOnlineGalleryIDChanged();
		partial void OnFlowProjectGuidChanging(System.Nullable<System.Guid> value);
		partial void OnFlowProjectGuidChanged();
		partial void OnGalleryIDChanging(string value);
		partial void OnGalleryIDChanged();
		partial void OnGalleryCodeChanging(string value);
		partial void OnGalleryCodeChanged();
		partial void OnGalleryURLChanging(string value);
		partial void OnGalleryURLChanged();
		partial void OnGalleryNameChanging(string value);
		partial void OnGalleryNameChanged();
		partial void OnRetouchOptionIDChanging(string value);
		partial void OnRetouchOptionIDChanged();
		partial void OnGalleryBackgroundListChanging(string value);
		partial void OnGalleryBackgroundListChanged();
		partial void OnApplyCropsChanging(System.Nullable<bool> value);
		partial void OnApplyCropsChanged();
		partial void OnLastModifyDateChanging(System.Nullable<System.DateTime> value);
		partial void OnLastModifyDateChanged();
		partial void OnIncludeGroupImagesChanging(bool value);
		partial void OnIncludeGroupImagesChanged();
		partial void OnShippingOptionChanging(string value);
		partial void OnShippingOptionChanged();
		partial void OnShippingFeeChanging(System.Nullable<int> value);
		partial void OnShippingFeeChanged();
		#endregion
	}
}
#pragma warning restore 1591
