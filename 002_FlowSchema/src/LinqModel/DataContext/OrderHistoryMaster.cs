/*
 * Maps a table keyed by a string order ID to an entity that holds a submission date and owns the
 * OrderHistory rows sharing that OrderID. Mapped setters raise PropertyChanging before and
 * PropertyChanged after storing a new value, with partial hooks around them, so LINQ to SQL change
 * tracking and bound views see edits. The child set's attach and detach callbacks keep each
 * child's back-reference in step with this master.
 */
namespace Flow.Schema.LinqModel.DataContext {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderHistoryMaster : INotifyPropertyChanging, INotifyPropertyChanged {
		
		/// <summary>
		/// One shared args instance with an empty property name serves every PropertyChanging
		/// raise, so no allocation happens per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _OrderID;
		
		private System.DateTime _OrderSubmittedDate;
		
		private EntitySet<OrderHistory> _OrderHistories;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnOrderIDChanging(string value);
    partial void OnOrderIDChanged();
    partial void OnOrderSubmittedDateChanging(System.DateTime value);
    partial void OnOrderSubmittedDateChanged();
    #endregion
		
		public OrderHistoryMaster() {
			// The callbacks run whenever an OrderHistory is added to or removed from the set,
			// which is how each child's OrderHistoryMaster follows this collection.
			this._OrderHistories = new EntitySet<OrderHistory>(new Action<OrderHistory>(this.attach_OrderHistories), new Action<OrderHistory>(this.detach_OrderHistories));
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string OrderID {
			get {
				return this._OrderID;
			}
			set {
				// Equal values return early, so reassigning the same ID raises no events and calls
				// no hooks.
				if ((this._OrderID != value)) {
					this.OnOrderIDChanging(value);
					this.SendPropertyChanging();
					this._OrderID = value;
					this.SendPropertyChanged("OrderID");
					this.OnOrderIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderSubmittedDate", DbType="DateTime NOT NULL")]
		public System.DateTime OrderSubmittedDate {
			get {
				return this._OrderSubmittedDate;
			}
			set {
				if ((this._OrderSubmittedDate != value)) {
					this.OnOrderSubmittedDateChanging(value);
					this.SendPropertyChanging();
					this._OrderSubmittedDate = value;
					this.SendPropertyChanged("OrderSubmittedDate");
					this.OnOrderSubmittedDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="OrderHistoryMaster_OrderHistory", Storage="_OrderHistories", ThisKey="OrderID", OtherKey="OrderID")]
		public EntitySet<OrderHistory> OrderHistories {
			get {
				return this._OrderHistories;
			}
			set {
				// Assign loads the given items into the existing set rather than replacing the
				// instance, so the callbacks wired in the constructor stay attached.
				this._OrderHistories.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging() {
			if ((this.PropertyChanging != null)) {
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChanged != null)) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// PropertyChanging is raised on this master before the child's reference is pointed at it.
		/// </summary>
		private void attach_OrderHistories(OrderHistory entity) {
			this.SendPropertyChanging();
			entity.OrderHistoryMaster = this;
		}
		
		private void detach_OrderHistories(OrderHistory entity) {
			this.SendPropertyChanging();
			entity.OrderHistoryMaster = null;
		}
	}
}
#pragma warning restore 1591
