/*
 * Maps an organizational unit type row for LINQ to SQL, pairing a required description with an
 * organization type number. Its setters use the same guarded raise-changing, write, raise-changed
 * pattern as the other entities. ConvertFrom turns an arbitrary object into a
 * ProjectTemplateOrganizationalUnitType, either passing one through unchanged or building one from
 * this type.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class OrganizationalUnitType: INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One reused args object with no property name, shared by every changing notification.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private int _OrganizationalUnitTypeID;
		
		private int _OrganizationTypeID;
		
		private string _OrganizationalUnitTypeDesc;

		public OrganizationalUnitType()
		{
		}

		#region Model Properties

		/// <summary>
		/// Identity key set by the database and read back after an insert; until then it holds 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationalUnitTypeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrganizationalUnitTypeID
		{
			get
			{
				return this._OrganizationalUnitTypeID;
			}
			set
			{
				if ((this._OrganizationalUnitTypeID != value))
				{
					this.SendPropertyChanging();
					this._OrganizationalUnitTypeID = value;
					this.SendPropertyChanged("OrganizationalUnitTypeID");
				}
			}
		}
		
		/// <summary>
		/// Stored only as an integer; no association to Organization is declared here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationTypeID", DbType="Int NOT NULL")]
		public int OrganizationTypeID
		{
			get
			{
				return this._OrganizationTypeID;
			}
			set
			{
				if ((this._OrganizationTypeID != value))
				{
					this.SendPropertyChanging();
					this._OrganizationTypeID = value;
					this.SendPropertyChanged("OrganizationTypeID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationalUnitTypeDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string OrganizationalUnitTypeDesc
		{
			get
			{
				return this._OrganizationalUnitTypeDesc;
			}
			set
			{
				// Equal values, compared by content for strings, raise no events.
				if ((this._OrganizationalUnitTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._OrganizationalUnitTypeDesc = value;
					this.SendPropertyChanged("OrganizationalUnitTypeDesc");
				}
			}
		}
		
		#endregion
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Passes a ProjectTemplateOrganizationalUnitType through as the same instance, and builds
		/// a new one from an OrganizationalUnitType carrying only the description, with no IDs
		/// copied. Null or any other type yields null, since the 'as' casts both fail.
		/// </summary>
		public static ProjectTemplateOrganizationalUnitType ConvertFrom(object item)
		{
			var ptouType = item as ProjectTemplateOrganizationalUnitType;
			if (ptouType != null)
			{
				return ptouType;
			}

			var ouType = item as OrganizationalUnitType;
			if (ouType != null)
			{
				return new ProjectTemplateOrganizationalUnitType
				{
					ProjectTemplateOrganizationalUnitTypeDesc = ouType.OrganizationalUnitTypeDesc
				};
			}

			return null;
		}
	}
}
