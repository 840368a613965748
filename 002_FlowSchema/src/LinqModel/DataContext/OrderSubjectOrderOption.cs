/*
 * Maps one database row linking a catalog option to a SubjectOrder for LINQ to SQL, and adds
 * unmapped price and tax helpers. The mapped setters act only when the value differs: they raise
 * PropertyChanging, store the value, then raise PropertyChanged, so a DataContext can track edits.
 * The SubjectOrder association and the SubjectOrderID column share one key. Setting the
 * association writes the ID, and the ID setter refuses to change once the association holds a
 * value. FlowCatalogOption is unmapped, and only the constructor and Clone set it.
 */
#pragma warning disable 1591

namespace Flow.Schema.LinqModel.DataContext {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using Flow.Lib.Helpers;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class OrderSubjectOrderOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty name serves every PropertyChanging call, so listeners
		/// learn that something is changing but not which member.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _OrderSubjectOrderOption1;
		
		private System.Nullable<int> _SubjectOrderID;
		
		private System.Nullable<System.Guid> _FlowCatalogOptionGuid;
		
		private string _ResourceURL;
		
		private System.Nullable<System.DateTime> _DateAdded;
		
		private System.Nullable<int> _LabOrderID;
		
		private System.Nullable<System.DateTime> _LabOrderDate;
		
		private EntityRef<SubjectOrder> _SubjectOrder;
		/// <summary>
		/// Holds the cached tax factor, not the percentage; zero means it has not been computed
		/// yet.
		/// </summary>
		private decimal _taxRate;

		public FlowCatalogOption FlowCatalogOption { get; internal set; }
		/// <summary>
		/// Lazily computes 1 + TaxRate/100 from the option's catalog, so a TaxRate of 8 gives 1.08.
		/// The result is cached, so later changes to the catalog rate are not seen; with no
		/// FlowCatalogOption the getter returns 0.
		/// </summary>
		internal decimal TaxFactor
		{
			get
			{
				if (_taxRate == 0 && FlowCatalogOption != null)
					_taxRate = (1 + this.FlowCatalogOption.FlowCatalog.TaxRate / 100);
				return _taxRate;
			}
			// The setter takes a percentage, not a factor: assigning 8 stores 1.08. Clone turns
			// the getter's factor back into a percentage before passing it to this setter.
			set { _taxRate = 1 + (value / 100); }
		}
		public decimal ExpandedPrice { get { return FlowCatalogOption == null? 0m: FlowCatalogOption.Price; } }

		/// <summary>
		/// Applies the factor only to options flagged Taxed: a price of 10 with a factor of 1.08
		/// yields 10.80; otherwise the result equals ExpandedPrice.
		/// </summary>
		public decimal TaxedExpandedPrice { get { return FlowCatalogOption != null && FlowCatalogOption.Taxed? this.FlowCatalogOption.Price * TaxFactor: ExpandedPrice; } }
		
		public string ExpandedPriceDisplayText { get { return FlowCatalogOption == null? "$0.0": this.FlowCatalogOption.Price.CurrencyFormat("$"); } }

		public string TaxedExpandedPriceDisplayText { get { return TaxedExpandedPrice.CurrencyFormat("$"); } }

		/// <summary>
		/// Prints the factor minus one, so 1.08 shows "(x 0.08) Tax"; with no option attached the
		/// factor is 0 and this shows -1.
		/// </summary>
		public string TaxDisplayText { get { return string.Format("(x {0}) Tax", this.TaxFactor - 1); } }

		/// <summary>
		/// Chains to the parameterless constructor so the EntityRef is ready before the
		/// SubjectOrder setter uses it. That setter already adds this object to
		/// subjectOrder.OrderSubjectOrderOptions and copies its ID, so the next SubjectOrderID
		/// assignment passes an equal value and does not throw. Both arguments are dereferenced, so
		/// neither may be null.
		/// </summary>
		public OrderSubjectOrderOption(FlowCatalogOption flowCatalogOption, SubjectOrder subjectOrder) : this()
		{
			FlowCatalogOption = flowCatalogOption;
			SubjectOrder = subjectOrder;
			this.SubjectOrderID = subjectOrder.SubjectOrderID;
			this.ResourceURL = flowCatalogOption.NordaTiaCatalogOption.ResourceURL;
		}
		/// <summary>
		/// Copies every mapped column, the primary key included, and shares the FlowCatalogOption
		/// and SubjectOrder references. Assigning SubjectOrder also adds the copy to that order's
		/// collection beside the original. The factor is turned back into a percentage for the
		/// setter: 1.08 becomes 8 and is stored as 1.08 again, while 0 becomes -100 and is stored
		/// as 0.
		/// </summary>
		internal OrderSubjectOrderOption Clone()
		{
			return new OrderSubjectOrderOption() {LabOrderDate = LabOrderDate, LabOrderID = LabOrderID, FlowCatalogOption = this.FlowCatalogOption, FlowCatalogOptionGuid = FlowCatalogOptionGuid, OrderSubjectOrderOption1 = OrderSubjectOrderOption1, ResourceURL = ResourceURL, SubjectOrder = this.SubjectOrder, SubjectOrderID = SubjectOrderID, TaxFactor = (this.TaxFactor - 1) * 100, DateAdded = DateAdded};
		}
		
		public event PropertyChangingEventHandler PropertyChanging;			
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void SendPropertyChanging()
		{
			if(PropertyChanging != null)
				PropertyChanging(this, emptyChangingEventArgs);
		}
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((PropertyChanged != null))			
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			
		}
		
		/// <summary>
		/// C# forbids a member named like its enclosing class, so the OrderSubjectOrderOption
		/// column maps to this suffixed property. The database assigns the identity value, and
		/// AutoSync reads it back after insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="OrderSubjectOrderOption", Storage="_OrderSubjectOrderOption1", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrderSubjectOrderOption1
		{
			get
			{
				return this._OrderSubjectOrderOption1;
			}
			set
			{
				if ((this._OrderSubjectOrderOption1 != value))
				{
					this.SendPropertyChanging();
					this._OrderSubjectOrderOption1 = value;
					this.SendPropertyChanged("OrderSubjectOrderOption1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectOrderID", DbType="Int")]
		public System.Nullable<int> SubjectOrderID
		{
			get
			{
				return this._SubjectOrderID;
			}
			set
			{
				if ((this._SubjectOrderID != value))
				{
					// Once the association is loaded or assigned, the key may only change through
					// SubjectOrder; passing a differing value here throws.
					if (this._SubjectOrder.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SubjectOrderID = value;
					this.SendPropertyChanged("SubjectOrderID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowCatalogOptionGuid", DbType="UniqueIdentifier")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceURL", DbType="NVarChar(256)")]
		public string ResourceURL
		{
			get
			{
				return this._ResourceURL;
			}
			set
			{
				if ((this._ResourceURL != value))
				{
					this.SendPropertyChanging();
					this._ResourceURL = value;
					this.SendPropertyChanged("ResourceURL");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateAdded", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateAdded
		{
			get
			{
				return this._DateAdded;
			}
			set
			{
				if ((this._DateAdded != value))
				{
					this.SendPropertyChanging();
					this._DateAdded = value;
					this.SendPropertyChanged("DateAdded");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LabOrderID", DbType="Int")]
		public System.Nullable<int> LabOrderID
		{
			get
			{
				return this._LabOrderID;
			}
			set
			{
				if ((this._LabOrderID != value))
				{
					this.SendPropertyChanging();
					this._LabOrderID = value;
					this.SendPropertyChanged("LabOrderID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LabOrderDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> LabOrderDate
		{
			get
			{
				return this._LabOrderDate;
			}
			set
			{
				if ((this._LabOrderDate != value))
				{
					this.SendPropertyChanging();
					this._LabOrderDate = value;
					this.SendPropertyChanged("LabOrderDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SubjectOrder_OrderSubjectOrderOption", Storage="_SubjectOrder", ThisKey="SubjectOrderID", OtherKey="SubjectOrderID", IsForeignKey=true)]
		public SubjectOrder SubjectOrder
		{
			get
			{
				return this._SubjectOrder.Entity;
			}
			set
			{
				SubjectOrder previousValue = this._SubjectOrder.Entity;
				// Also runs when nothing has been loaded yet, so even assigning null marks the
				// association as assigned.
				if (((previousValue != value) 
							|| (this._SubjectOrder.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SubjectOrder.Entity = null;
						previousValue.OrderSubjectOrderOptions.Remove(this);
					}
					this._SubjectOrder.Entity = value;
					if ((value != null))
					{
						value.OrderSubjectOrderOptions.Add(this);
						// Writes the field directly, since the SubjectOrderID setter would throw
						// now that the association has a value.
						this._SubjectOrderID = value.SubjectOrderID;
					}
					else
					{
						this._SubjectOrderID = default(Nullable<int>);
					}
					this.SendPropertyChanged("SubjectOrder");
				}
			}
		}
		
		public OrderSubjectOrderOption()
		{
			// The empty EntityRef has neither loaded nor been assigned a value, so SubjectOrderID
			// can be set freely until SubjectOrder is assigned.
			this._SubjectOrder = default(EntityRef<SubjectOrder>);
		}
	}
}
#pragma warning restore 1591
