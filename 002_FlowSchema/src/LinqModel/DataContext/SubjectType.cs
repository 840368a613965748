/*
 * Defines a LINQ to SQL entity for a subject type with an identity key, an organization type ID
 * and a description, using the same change-notifying setters as its sibling entities. ConvertFrom
 * maps an arbitrary object onto a ProjectTemplateSubjectType: it passes existing ones through and
 * builds new ones from a SubjectType.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class SubjectType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SubjectTypeID;
		
		/// <summary>
		/// A plain integer column with no association declared, so no navigation property or
		/// foreign-key guard exists for it.
		/// </summary>
		private int _OrganizationTypeID;
		
		private string _SubjectTypeDesc;
		
		public SubjectType()
		{
		}

		/// <summary>
		/// Identity key filled in by the database on insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectTypeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int SubjectTypeID
		{
			get
			{
				return this._SubjectTypeID;
			}
			set
			{
				if ((this._SubjectTypeID != value))
				{
					this.SendPropertyChanging();
					this._SubjectTypeID = value;
					this.SendPropertyChanged("SubjectTypeID");
				}
			}
		}
		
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectTypeDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string SubjectTypeDesc
		{
			get
			{
				return this._SubjectTypeDesc;
			}
			set
			{
				if ((this._SubjectTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._SubjectTypeDesc = value;
					this.SendPropertyChanged("SubjectTypeDesc");
				}
			}
		}
		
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
		/// Returns the same instance when given a ProjectTemplateSubjectType, and a new one when
		/// given a SubjectType. It returns null for null or any other type, so callers must check
		/// the result.
		/// </summary>
		public static ProjectTemplateSubjectType ConvertFrom(object item)
		{
			if (item is ProjectTemplateSubjectType)
				return (ProjectTemplateSubjectType)item;

			// Only the description is copied; the new object has ProjectTemplateSubjectTypeID,
			// ProjectTemplateID and ProjectTemplateOrganizationalUnitTypeID all at 0 and no
			// references set, so those key setters will still accept values.
			if(item is SubjectType)
				return new ProjectTemplateSubjectType 
				{ 
						ProjectTemplateSubjectTypeDesc = (item as SubjectType).SubjectTypeDesc 
				};

			return null;

		}
	}
}
