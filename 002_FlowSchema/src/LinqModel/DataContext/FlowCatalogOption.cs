/*
 * A LINQ to SQL mapped row for one catalog option. Each column setter raises PropertyChanging
 * before a write and PropertyChanged after it, and only when the value differs, so the data
 * context can track edits. The two foreign-key associations keep the key field and the other
 * side's FlowCatalogOptions collection in step. Custom members add an unmapped UseOption flag and
 * classify the option by the Label of its linked option group. Three constructors build an option
 * from import data or from another option: they copy the scalar columns first, then attach the
 * matching NordaTiaCatalogOption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// One option inside a project's catalog, with its price, tax flag and map code, linked to a
	/// FlowCatalog and an NordaTiaCatalogOption.
	/// </summary>
	[Table]
	public class FlowCatalogOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging, so
		/// listeners learn that some change is coming but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _FlowCatalogOptionID;
		private int _FlowCatalogID;
		private int _NordaTiaCatalogOptionID;
		private decimal _Price;
		private bool _Taxed;
		private string _Map;
		private System.Nullable<System.Guid> _FlowCatalogOptionGuid;
		private System.Nullable<int> _IQPrimaryKey;
		/// <summary>
		/// HasLoadedOrAssignedValue on these references decides whether the matching ID setter may
		/// still be used.
		/// </summary>
		private EntityRef<FlowCatalog> _FlowCatalog;
		private EntityRef<NordaTiaCatalogOption> _NordaTiaCatalogOption;

		private bool _useOption;

		public FlowCatalogOption()
		{
			this._FlowCatalog = default(EntityRef<FlowCatalog>);
			this._NordaTiaCatalogOption = default(EntityRef<NordaTiaCatalogOption>);
		}

		/// <summary>
		/// The database fills this identity column on insert, and AutoSync.OnInsert copies the new
		/// value back into the object after the insert.
		/// </summary>
		[Column(Storage = "_FlowCatalogOptionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int FlowCatalogOptionID
		{
			get
			{
				return this._FlowCatalogOptionID;
			}
			set
			{
				if ((this._FlowCatalogOptionID != value))
				{
					this.SendPropertyChanging();
					this._FlowCatalogOptionID = value;
					this.SendPropertyChanged("FlowCatalogOptionID");
				}
			}
		}

		[Column(Storage = "_FlowCatalogID", DbType = "Int NOT NULL")]
		public int FlowCatalogID
		{
			get
			{
				return this._FlowCatalogID;
			}
			set
			{
				if ((this._FlowCatalogID != value))
				{
					// Once the FlowCatalog reference is loaded or assigned, the key can change
					// only through the FlowCatalog property, so the ID and the reference cannot
					// disagree.
					if (this._FlowCatalog.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._FlowCatalogID = value;
					this.SendPropertyChanged("FlowCatalogID");
				}
			}
		}

		[Column(Storage = "_NordaTiaCatalogOptionID", DbType = "Int NOT NULL")]
		public int NordaTiaCatalogOptionID
		{
			get
			{
				return this._NordaTiaCatalogOptionID;
			}
			set
			{
				if ((this._NordaTiaCatalogOptionID != value))
				{
					// As with FlowCatalogID, the key is locked once the NordaTiaCatalogOption
					// reference is loaded or assigned.
					if (this._NordaTiaCatalogOption.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._NordaTiaCatalogOptionID = value;
					this.SendPropertyChanged("NordaTiaCatalogOptionID");
				}
			}
		}

		[Column(Storage = "_Price", DbType = "Money NOT NULL")]
		public decimal Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				if ((this._Price != value))
				{
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
				}
			}
		}

		[Column(Storage = "_Taxed", DbType = "Bit NOT NULL")]
		public bool Taxed
		{
			get
			{
				return this._Taxed;
			}
			set
			{
				if ((this._Taxed != value))
				{
					this.SendPropertyChanging();
					this._Taxed = value;
					this.SendPropertyChanged("Taxed");
				}
			}
		}

		[Column(Storage = "_Map", DbType = "NVarChar(16) NOT NULL", CanBeNull = false)]
		public string Map
		{
			get
			{
				return this._Map;
			}
			set
			{
				if ((this._Map != value))
				{
					this.SendPropertyChanging();
					this._Map = value;
					this.SendPropertyChanged("Map");
				}
			}
		}

		[Column(Storage = "_FlowCatalogOptionGuid", DbType = "UniqueIdentifier")]
		public System.Nullable<System.Guid> FlowCatalogOptionGuid
		{
			get
			{
				return this._FlowCatalogOptionGuid;
			}
			set
			{
				if ((this._FlowCatalogOptionGuid != value))
				{
					this.SendPropertyChanging();
					this._FlowCatalogOptionGuid = value;
					this.SendPropertyChanged("FlowCatalogOptionGuid");
				}
			}
		}

		/// <summary>
		/// Constructors match this value against PrimaryKey in the imported catalog's
		/// CatalogOptionList to find the linked NordaTiaCatalogOption.
		/// </summary>
		[Column(Storage = "_IQPrimaryKey", DbType = "Int")]
		public System.Nullable<int> IQPrimaryKey
		{
			get
			{
				return this._IQPrimaryKey;
			}
			set
			{
				if ((this._IQPrimaryKey != value))
				{
					this.SendPropertyChanging();
					this._IQPrimaryKey = value;
					this.SendPropertyChanged("IQPrimaryKey");
				}
			}
		}

		[Association(Name = "FlowCatalog_FlowCatalogOption", Storage = "_FlowCatalog", ThisKey = "FlowCatalogID", OtherKey = "FlowCatalogID", IsForeignKey = true)]
		public FlowCatalog FlowCatalog
		{
			get
			{
				return this._FlowCatalog.Entity;
			}
			set
			{
				FlowCatalog previousValue = this._FlowCatalog.Entity;
				// The second test lets a first assignment through even when the value equals the
				// current entity, including null, so the reference becomes marked as assigned.
				if (((previousValue != value) 
							|| (this._FlowCatalog.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The option is detached from the old catalog's collection before it is
						// added to the new one, so it sits in at most one of the two.
						this._FlowCatalog.Entity = null;
						previousValue.FlowCatalogOptions.Remove(this);
					}
					this._FlowCatalog.Entity = value;
					if ((value != null))
					{
						value.FlowCatalogOptions.Add(this);
						// The key is written to the backing field rather than the FlowCatalogID
						// setter, because the reference is now assigned and that setter would
						// throw.
						this._FlowCatalogID = value.FlowCatalogID;
					}
					else
					{
						// Assigning null resets the key to 0, which a NOT NULL foreign key column
						// will not match to any catalog.
						this._FlowCatalogID = default(int);
					}
					this.SendPropertyChanged("FlowCatalog");
				}
			}
		}

		[Association(Name = "NordaTiaCatalogOption_FlowCatalogOption", Storage = "_NordaTiaCatalogOption", ThisKey = "NordaTiaCatalogOptionID", OtherKey = "NordaTiaCatalogOptionID", IsForeignKey = true)]
		public NordaTiaCatalogOption NordaTiaCatalogOption
		{
			get
			{
				return this._NordaTiaCatalogOption.Entity;
			}
			set
			{
				// Same pattern as FlowCatalog: for example, assigning an option whose
				// NordaTiaCatalogOptionID is 7 adds this row to its FlowCatalogOptions and sets
				// the key to 7.
				NordaTiaCatalogOption previousValue = this._NordaTiaCatalogOption.Entity;
				if (((previousValue != value) 
							|| (this._NordaTiaCatalogOption.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._NordaTiaCatalogOption.Entity = null;
						previousValue.FlowCatalogOptions.Remove(this);
					}
					this._NordaTiaCatalogOption.Entity = value;
					if ((value != null))
					{
						value.FlowCatalogOptions.Add(this);
						this._NordaTiaCatalogOptionID = value.NordaTiaCatalogOptionID;
					}
					else
					{
						this._NordaTiaCatalogOptionID = default(int);
					}
					this.SendPropertyChanged("NordaTiaCatalogOption");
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

		#region Custom Methods

		/// <summary>
		/// UseOption has no Column attribute, so it is never saved. Its setter raises
		/// PropertyChanged on every assignment, even one that keeps the same value, and it never
		/// raises PropertyChanging.
		/// </summary>
		public bool UseOption
		{
			get { return this._useOption;}
			set
			{
				this._useOption = value;
				this.SendPropertyChanged("UseOption");
			}
		}

		public bool IsCustomizableOption
		{
			get
			{
				if (this.IsSubjectOrderOption == true || this.IsImageOption == true)
				{
					return true;
				}

				return false;
			}
		}

		public bool IsSubjectOrderOption
		{
			get
			{
				// The label is lowercased before the comparison, so "Subject Order Options"
				// matches. This requires NordaTiaCatalogOption, its group and the Label to be
				// non-null.
				if (this.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label.ToLower() == "subject order options")
				{
					return true;
				}

				return false;
			}
		}

		public bool IsImageOption
		{
			get
			{
				// Either the label text or the group's own IsImageOption flag is enough to make
				// this true.
				if (this.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label.ToLower() == "image options" || this.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.IsImageOption == true)
				{
					return true;
				}
				
				return false;
			}
		}

		public bool IsOrderOption
		{
			get
			{
				if (this.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label.ToLower() == "order options")
				{
					return true;
				}
				
				return false;
			}
		}

		/// <summary>
		/// Only the source's Guid, Map, Price, Taxed and IQPrimaryKey are copied here.
		/// FlowCatalogID and the FlowCatalog association are not set in this constructor.
		/// </summary>
		public FlowCatalogOption(FlowProjectDataContext importProjectDataContext,
																Control_FlowCatalogOption sourceCatalogOption,
																NordaTiaCatalog sourceNordaTiaCatalog,
																FlowCatalog flowCatalog) : this()
		{
			this.FlowCatalogOptionGuid = sourceCatalogOption.FlowCatalogOptionGuid;
			this.Map = sourceCatalogOption.Map;
			this.Price = sourceCatalogOption.Price;
			this.Taxed = sourceCatalogOption.Taxed;
			this.IQPrimaryKey = sourceCatalogOption.IQPrimaryKey;

			// The option is linked only when the imported catalog has an entry whose PrimaryKey
			// equals IQPrimaryKey; otherwise both NordaTiaCatalogOptionID and the association
			// stay unset, so IsSubjectOrderOption, IsImageOption and IsOrderOption would
			// dereference a null NordaTiaCatalogOption.
			if (sourceNordaTiaCatalog.CatalogOptionList.Any(co => co.PrimaryKey == this.IQPrimaryKey))
			{
				// The ID must be set before the reference: once the reference is assigned, the ID
				// setter throws ForeignKeyReferenceAlreadyHasValueException. If several entries
				// share the key, First picks the earliest.
				this.NordaTiaCatalogOptionID = sourceNordaTiaCatalog.CatalogOptionList.First(co => co.PrimaryKey == this.IQPrimaryKey).NordaTiaCatalogOptionID;
				this.NordaTiaCatalogOption = sourceNordaTiaCatalog.CatalogOptionList.First(co => co.PrimaryKey == this.IQPrimaryKey);
			}
		}

		/// <summary>
		/// Does the same mapping as the constructor above, without taking a data context.
		/// </summary>
		public FlowCatalogOption(Control_FlowCatalogOption sourceCatalogOption,
																NordaTiaCatalog sourceNordaTiaCatalog,
																FlowCatalog flowCatalog) : this()
		{
			this.FlowCatalogOptionGuid = sourceCatalogOption.FlowCatalogOptionGuid;
			this.Map = sourceCatalogOption.Map;
			this.Price = sourceCatalogOption.Price;
			this.Taxed = sourceCatalogOption.Taxed;
			this.IQPrimaryKey = sourceCatalogOption.IQPrimaryKey;

			if (sourceNordaTiaCatalog.CatalogOptionList.Any(co => co.PrimaryKey == this.IQPrimaryKey))
			{
				this.NordaTiaCatalogOptionID = sourceNordaTiaCatalog.CatalogOptionList.First(co => co.PrimaryKey == this.IQPrimaryKey).NordaTiaCatalogOptionID;
				this.NordaTiaCatalogOption = sourceNordaTiaCatalog.CatalogOptionList.First(co => co.PrimaryKey == this.IQPrimaryKey);
			}
		}

		/// <summary>
		/// The copy gets a fresh Guid so it can be told apart from its source. FlowCatalogOptionID
		/// stays 0 until insert, and FlowCatalog and UseOption are not copied.
		/// </summary>
		public FlowCatalogOption(FlowCatalogOption sourceCatalogOption) : this()
		{
			this.FlowCatalogOptionGuid = Guid.NewGuid();
			this.Map = sourceCatalogOption.Map;
			this.Price = sourceCatalogOption.Price;
			this.Taxed = sourceCatalogOption.Taxed;
			this.IQPrimaryKey = sourceCatalogOption.IQPrimaryKey;
			// The ID is copied before the reference, for the same ordering reason as in the import
			// constructors. If the source has no NordaTiaCatalogOption, assigning null resets this
			// ID to 0.
			this.NordaTiaCatalogOptionID = sourceCatalogOption.NordaTiaCatalogOptionID;
			// Assigning the shared reference also adds the copy to that option's
			// FlowCatalogOptions, next to the source.
			this.NordaTiaCatalogOption = sourceCatalogOption.NordaTiaCatalogOption;
		}

		#endregion
	}
}
