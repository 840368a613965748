/*
 * Defines a LINQ to SQL entity for a two-column lookup row: an integer key and a description of up
 * to 64 characters. Its setters raise the change events only when a value actually changes.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class ProjectTemplateUnitScope : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ProjectTemplateUnitScopeID;
		
		private string _ProjectTemplateUnitScopeDesc;
		
		public ProjectTemplateUnitScope()
		{
		}

		/// <summary>
		/// The key is marked IsPrimaryKey but not IsDbGenerated, so the application must set
		/// ProjectTemplateUnitScopeID before insert; nothing assigns it here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateUnitScopeID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int ProjectTemplateUnitScopeID
		{
			get
			{
				return this._ProjectTemplateUnitScopeID;
			}
			set
			{
				// Assigning the same value again is a no-op and raises neither event.
				if ((this._ProjectTemplateUnitScopeID != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateUnitScopeID = value;
					this.SendPropertyChanged("ProjectTemplateUnitScopeID");
				}
			}
		}
		
		/// <summary>
		/// NVarChar(64) NOT NULL with CanBeNull=false: the mapping expects a non-null string, but
		/// this setter does not check its length or null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateUnitScopeDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string ProjectTemplateUnitScopeDesc
		{
			get
			{
				return this._ProjectTemplateUnitScopeDesc;
			}
			set
			{
				if ((this._ProjectTemplateUnitScopeDesc != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateUnitScopeDesc = value;
					this.SendPropertyChanged("ProjectTemplateUnitScopeDesc");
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
	}
}
