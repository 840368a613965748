/*
 * Maps one row of the OrderHistory table to a LINQ to SQL entity recording when an order package
 * was submitted under an order id. It holds EntityRef links to an OrderPackage, an
 * OrderHistoryMaster and, through a one-to-one self-association on OrderHistoryID, another
 * OrderHistory. Scalar key setters refuse to change a key once its linked entity is loaded or
 * assigned. Association setters keep both ends in step: they detach from the old partner, attach
 * to the new one, and copy the partner's key into the local key field. Change events wrap each
 * update so a tracker sees the state before it changes.
 */
#pragma warning disable 1591

namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _OrderHistoryID;
		
		private int _OrderPackageID;
		
		private System.DateTime _OrderSubmittedDate;
		
		private string _OrderID;

		/// <summary>
		/// Non-foreign-key side of the unique self-association; it refers back to the row whose
		/// OrderHistory_OrderHistory points at this one.
		/// </summary>
		private EntityRef<OrderHistory> _OrderHistory_OrderHistory1;
		
		/// <summary>
		/// Foreign-key side of the self-association; it supplies this row's OrderHistoryID when
		/// assigned.
		/// </summary>
		private EntityRef<OrderHistory> _OrderHistory_OrderHistory;
		
		private EntityRef<OrderHistoryMaster> _OrderHistoryMaster;
		
		private EntityRef<OrderPackage> _OrderPackage;

		public OrderHistory()
		{
			// Starts every reference as an empty default EntityRef: nothing is loaded or assigned,
			// so the key setters accept changes until a linked entity is set.
			this._OrderHistory_OrderHistory1 = default(EntityRef<OrderHistory>);
			this._OrderHistory_OrderHistory = default(EntityRef<OrderHistory>);
			this._OrderHistoryMaster = default(EntityRef<OrderHistoryMaster>);
			this._OrderPackage = default(EntityRef<OrderPackage>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderHistoryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrderHistoryID
		{
			get
			{
				return this._OrderHistoryID;
			}
			set
			{
				if ((this._OrderHistoryID != value))
				{
					// Once the self-reference holds a value, OrderHistoryID must come from that
					// entity; changing the key directly would make the two disagree, so it throws
					// instead.
					if (this._OrderHistory_OrderHistory.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnOrderHistoryIDChanging(value);
					this.SendPropertyChanging();
					this._OrderHistoryID = value;
					this.SendPropertyChanged("OrderHistoryID");
					this.OnOrderHistoryIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderPackageID", DbType="Int NOT NULL")]
		public int OrderPackageID
		{
			get
			{
				return this._OrderPackageID;
			}
			set
			{
				if ((this._OrderPackageID != value))
				{
					// The same guard applies to the package link: set OrderPackage, or change
					// OrderPackageID only before any package is attached.
					if (this._OrderPackage.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnOrderPackageIDChanging(value);
					this.SendPropertyChanging();
					this._OrderPackageID = value;
					this.SendPropertyChanged("OrderPackageID");
					this.OnOrderPackageIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderSubmittedDate", DbType="DateTime NOT NULL")]
		public System.DateTime OrderSubmittedDate
		{
			get
			{
				return this._OrderSubmittedDate;
			}
			set
			{
				if ((this._OrderSubmittedDate != value))
				{
					this.OnOrderSubmittedDateChanging(value);
					this.SendPropertyChanging();
					this._OrderSubmittedDate = value;
					this.SendPropertyChanged("OrderSubmittedDate");
					this.OnOrderSubmittedDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderID", DbType="NVarChar(50)")]
		public string OrderID
		{
			get
			{
				return this._OrderID;
			}
			set
			{
				if ((this._OrderID != value))
				{
					// OrderID is the key shared with OrderHistoryMaster, so it is locked while a
					// master is loaded or assigned.
					if (this._OrderHistoryMaster.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnOrderIDChanging(value);
					this.SendPropertyChanging();
					this._OrderID = value;
					this.SendPropertyChanged("OrderID");
					this.OnOrderIDChanged();
				}
			}
		}
		
		/// <summary>
		/// The unique, non-foreign-key end of the pair; its setter does not touch OrderHistoryID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="OrderHistory_OrderHistory", Storage="_OrderHistory_OrderHistory1", ThisKey="OrderHistoryID", OtherKey="OrderHistoryID", IsUnique=true, IsForeignKey=false)]
		public OrderHistory OrderHistory_OrderHistory1
		{
			get
			{
				return this._OrderHistory_OrderHistory1.Entity;
			}
			set
			{
				OrderHistory previousValue = this._OrderHistory_OrderHistory1.Entity;
				// The second test lets a first assignment proceed even when the value equals the
				// current one, for example null on an untouched reference, so the reference
				// becomes marked as assigned.
				if (((previousValue != value) 
							|| (this._OrderHistory_OrderHistory1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Clearing this end before telling the old partner matters: when the
						// partner's setter calls back into this property, it finds null already
						// stored and assigned, so it stops instead of recursing.
						this._OrderHistory_OrderHistory1.Entity = null;
						previousValue.OrderHistory_OrderHistory = null;
					}
					this._OrderHistory_OrderHistory1.Entity = value;
					if ((value != null))
					{
						// Setting the partner's foreign-key end calls back into this setter, which
						// finds value already stored and does nothing, so each end is written
						// once.
						value.OrderHistory_OrderHistory = this;
					}
					this.SendPropertyChanged("OrderHistory_OrderHistory1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_OrderHistory_OrderHistory", ThisKey="OrderHistoryID", OtherKey="OrderHistoryID", IsForeignKey=true)]
		public OrderHistory OrderHistory_OrderHistory
		{
			get
			{
				return this._OrderHistory_OrderHistory.Entity;
			}
			set
			{
				OrderHistory previousValue = this._OrderHistory_OrderHistory.Entity;
				if (((previousValue != value) 
							|| (this._OrderHistory_OrderHistory.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._OrderHistory_OrderHistory.Entity = null;
						previousValue.OrderHistory_OrderHistory1 = null;
					}
					this._OrderHistory_OrderHistory.Entity = value;
					if ((value != null))
					{
						value.OrderHistory_OrderHistory1 = this;
						// Copies the partner's key into the field directly, which bypasses the
						// guard in the OrderHistoryID setter and its events; the PropertyChanging
						// and PropertyChanged raised around this block cover the update.
						this._OrderHistoryID = value.OrderHistoryID;
					}
					else
					{
						// Detaching resets the key to 0, the default int, rather than leaving the
						// old partner's id.
						this._OrderHistoryID = default(int);
					}
					this.SendPropertyChanged("OrderHistory_OrderHistory");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="OrderHistoryMaster_OrderHistory", Storage="_OrderHistoryMaster", ThisKey="OrderID", OtherKey="OrderID", IsForeignKey=true)]
		public OrderHistoryMaster OrderHistoryMaster
		{
			get
			{
				return this._OrderHistoryMaster.Entity;
			}
			set
			{
				OrderHistoryMaster previousValue = this._OrderHistoryMaster.Entity;
				if (((previousValue != value) 
							|| (this._OrderHistoryMaster.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._OrderHistoryMaster.Entity = null;
						// Removes this row from the old master's OrderHistories collection before
						// the new master is attached, so the row is never listed under two
						// masters.
						previousValue.OrderHistories.Remove(this);
					}
					this._OrderHistoryMaster.Entity = value;
					if ((value != null))
					{
						value.OrderHistories.Add(this);
						// Takes OrderID from the new master so the key column matches the
						// association when changes are submitted.
						this._OrderID = value.OrderID;
					}
					else
					{
						// With no master, OrderID becomes null, the default for a string.
						this._OrderID = default(string);
					}
					this.SendPropertyChanged("OrderHistoryMaster");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="OrderPackage_OrderHistory", Storage="_OrderPackage", ThisKey="OrderPackageID", OtherKey="OrderPackageID", IsForeignKey=true)]
		public OrderPackage OrderPackage
		{
			get
			{
				return this._OrderPackage.Entity;
			}
			set
			{
				OrderPackage previousValue = this._OrderPackage.Entity;
				if (((previousValue != value) 
							|| (this._OrderPackage.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._OrderPackage.Entity = null;
						// Removes this row from the old package's OrderHistories collection before
						// joining the new one.
						previousValue.OrderHistories.Remove(this);
					}
					this._OrderPackage.Entity = value;
					if ((value != null))
					{
						value.OrderHistories.Add(this);
						// Copies the package key into the field directly, skipping the
						// OrderPackageID guard, which would throw because the reference is now
						// assigned.
						this._OrderPackageID = value.OrderPackageID;
					}
					else
					{
						this._OrderPackageID = default(int);
					}
					this.SendPropertyChanged("OrderPackage");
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
		#region Extensibility Method Definitions
		/// <summary>
		/// These hooks have no body here; calls to them do nothing unless another part of this
		/// partial class supplies one.
		/// </summary>
		partial void OnCreated();
		partial void OnOrderHistoryIDChanging(int value);
		partial void OnOrderHistoryIDChanged();
		partial void OnOrderPackageIDChanging(int value);
		partial void OnOrderPackageIDChanged();
		partial void OnOrderSubmittedDateChanging(System.DateTime value);
		partial void OnOrderSubmittedDateChanged();
		partial void OnOrderIDChanging(string value);
		partial void OnOrderIDChanged();
		#endregion
	}
}
#pragma warning restore 1591
