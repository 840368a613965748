/*
 * Maps a FlowProjectLocal row for LINQ to SQL, holding a project's id and guid, its template and
 * organization details, its owner and an image sequence number. Unlike the other entities here,
 * its primary key is not database generated, so FlowProjectID must be supplied; the copying
 * constructor takes it from a FlowProject. Each setter stores a value only when it differs from
 * the current one and wraps the store in PropertyChanging and PropertyChanged notifications. The
 * parameterless constructor leaves every field at its default, which LINQ to SQL needs in order to
 * create instances when it reads rows.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class FlowProjectLocal : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _FlowProjectID;

		private Guid _FlowProjectGuid;

		private int? _FlowProjectTemplateID;

		private int _OrganizationID;

		private int _OwnerUserID;

		private int _ImageSequenceID;

		private Guid? _FlowProjectTemplateGuid;

		private string _FlowProjectTemplateShortDescription;

		private string _OrganizationName;

		private Guid? _OrganizationGuid;

		/// <summary>
		/// This is a primary key without IsDbGenerated, so the value saved is whatever the
		/// application sets, and no two rows may share it.
		/// </summary>
		[Column(Storage = "_FlowProjectID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
		public int FlowProjectID
		{
			get
			{
				return _FlowProjectID;
			}
			set
			{
				if (_FlowProjectID != value)
				{
					SendPropertyChanging();
					_FlowProjectID = value;
					SendPropertyChanged("FlowProjectID");
				}
			}
		}

		/// <summary>
		/// A non-nullable Guid, so a new object holds Guid.Empty until this is set; a plain !=
		/// comparison is enough here.
		/// </summary>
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

		[Column(Storage = "_FlowProjectTemplateID", DbType = "Int")]
		public int? FlowProjectTemplateID
		{
			get
			{
				return _FlowProjectTemplateID;
			}
			set
			{
				int? flowProjectTemplateID = _FlowProjectTemplateID;
				int? num = value;
				// Checks both the value and its presence. Null against 0 gives matching
				// GetValueOrDefault results (0 and 0) but different HasValue, so the change is
				// still raised. Setting 5 over 5 matches on both and is skipped.
				if (!(flowProjectTemplateID.GetValueOrDefault() == num.GetValueOrDefault() & flowProjectTemplateID.HasValue == num.HasValue))
				{
					SendPropertyChanging();
					_FlowProjectTemplateID = value;
					SendPropertyChanged("FlowProjectTemplateID");
				}
			}
		}

		[Column(Storage = "_OrganizationID", DbType = "Int NOT NULL")]
		public int OrganizationID
		{
			get
			{
				return _OrganizationID;
			}
			set
			{
				if (_OrganizationID != value)
				{
					SendPropertyChanging();
					_OrganizationID = value;
					SendPropertyChanged("OrganizationID");
				}
			}
		}

		[Column(Storage = "_OwnerUserID", DbType = "Int NOT NULL")]
		public int OwnerUserID
		{
			get
			{
				return _OwnerUserID;
			}
			set
			{
				if (_OwnerUserID != value)
				{
					SendPropertyChanging();
					_OwnerUserID = value;
					SendPropertyChanged("OwnerUserID");
				}
			}
		}

		/// <summary>
		/// A plain stored number that the copying constructor starts at 0.
		/// </summary>
		[Column(Storage = "_ImageSequenceID", DbType = "Int NOT NULL")]
		public int ImageSequenceID
		{
			get
			{
				return _ImageSequenceID;
			}
			set
			{
				if (_ImageSequenceID != value)
				{
					SendPropertyChanging();
					_ImageSequenceID = value;
					SendPropertyChanged("ImageSequenceID");
				}
			}
		}

		[Column(Storage = "_FlowProjectTemplateGuid", DbType = "UniqueIdentifier")]
		public Guid? FlowProjectTemplateGuid
		{
			get
			{
				return _FlowProjectTemplateGuid;
			}
			set
			{
				Guid? flowProjectTemplateGuid = _FlowProjectTemplateGuid;
				Guid? guid = value;
				if (!(flowProjectTemplateGuid.HasValue == guid.HasValue & (!flowProjectTemplateGuid.HasValue || flowProjectTemplateGuid.GetValueOrDefault() == guid.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_FlowProjectTemplateGuid = value;
					SendPropertyChanged("FlowProjectTemplateGuid");
				}
			}
		}

		/// <summary>
		/// The column limits this to 50 characters, but the setter does not enforce that length.
		/// </summary>
		[Column(Storage = "_FlowProjectTemplateShortDescription", DbType = "NVarChar(50)")]
		public string FlowProjectTemplateShortDescription
		{
			get
			{
				return _FlowProjectTemplateShortDescription;
			}
			set
			{
				if (string.CompareOrdinal(_FlowProjectTemplateShortDescription, value) != 0)
				{
					SendPropertyChanging();
					_FlowProjectTemplateShortDescription = value;
					SendPropertyChanged("FlowProjectTemplateShortDescription");
				}
			}
		}

		[Column(Storage = "_OrganizationName", DbType = "NVarChar(128)")]
		public string OrganizationName
		{
			get
			{
				return _OrganizationName;
			}
			set
			{
				if (string.CompareOrdinal(_OrganizationName, value) != 0)
				{
					SendPropertyChanging();
					_OrganizationName = value;
					SendPropertyChanged("OrganizationName");
				}
			}
		}

		[Column(Storage = "_OrganizationGuid", DbType = "UniqueIdentifier")]
		public Guid? OrganizationGuid
		{
			get
			{
				return _OrganizationGuid;
			}
			set
			{
				Guid? organizationGuid = _OrganizationGuid;
				Guid? guid = value;
				if (!(organizationGuid.HasValue == guid.HasValue & (!organizationGuid.HasValue || organizationGuid.GetValueOrDefault() == guid.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_OrganizationGuid = value;
					SendPropertyChanged("OrganizationGuid");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Leaves all fields at their defaults: 0 for the ints, Guid.Empty for FlowProjectGuid and
		/// null for the nullable and string fields.
		/// </summary>
		public FlowProjectLocal()
		{
		}

		/// <summary>
		/// Copies the identity, template and organization details from flowProject; a null argument
		/// fails on its first read.
		/// </summary>
		public FlowProjectLocal(FlowProject flowProject)
		{
			// Going through the setters here raises no events that anyone receives, because
			// nothing can have subscribed to an object that is still being constructed.
			FlowProjectID = flowProject.FlowProjectID;
			FlowProjectGuid = flowProject.FlowProjectGuid;
			FlowProjectTemplateID = flowProject.FlowProjectTemplateID;
			OrganizationID = flowProject.OrganizationID;
			OrganizationName = flowProject.OrganizationName;
			OrganizationGuid = flowProject.OrganizationGuid;
			OwnerUserID = flowProject.OwnerUserID;
			// This equals the field's default, so the setter sees no change and the value stays 0.
			ImageSequenceID = 0;
			// These two are written straight to their fields, skipping the setters; since nothing
			// listens yet, the result matches going through the properties.
			_FlowProjectTemplateGuid = flowProject.FlowProjectTemplateGuid;
			_FlowProjectTemplateShortDescription = flowProject.FlowProjectTemplateShortDescription;
		}
	}
}
