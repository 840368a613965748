/*
 * A LINQ to SQL entity that pairs one subject image with one project image type, and records
 * whether that flag is assigned. Changing IsAssigned runs rules: an exclusive type raises its
 * event before the value is stored. A type with a positive MaxUses counts the subject's images
 * that use it after the value is stored, and reverts the assignment if the limit is passed. Every
 * change to IsAssigned then submits the subject's data context. The association setters keep both
 * sides' collections and the foreign-key ids in step, and the color properties test the unmapped
 * ImageFlag text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Windows;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class SubjectImageType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name, reused for every PropertyChanging
		/// raise, so listeners are not told which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _SubjectImageTypeID;
		private int _SubjectImageID;
		private int _ProjectImageTypeID;
		private bool _IsAssigned;
		private EntityRef<ProjectImageType> _ProjectImageType;
		private EntityRef<SubjectImage> _SubjectImage;

		/// <summary>
		/// Both events start with an empty delegate, so they can be raised without the null check
		/// that PropertyChanging and PropertyChanged need.
		/// </summary>
		public event EventHandler<Lib.Helpers.EventArgs<SubjectImageType>> ExclusiveImageTypeAssign = delegate { };
		public event EventHandler<Lib.Helpers.EventArgs<SubjectImageType>> MaxUsesImageTypeAssign = delegate { };

		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;

		public SubjectImageType()
		{
			_ProjectImageType = default(EntityRef<ProjectImageType>);
			_SubjectImage = default(EntityRef<SubjectImage>);
		}

		private void OnLoaded()
		{
			// Exclusive takes precedence: a type that is exclusive and also has MaxUses above zero
			// subscribes only to the exclusive handler. Both ProjectImageType and
			// SubjectImage.Subject must already be set.
			if (ProjectImageType.IsExclusive)
			{
				ExclusiveImageTypeAssign += SubjectImage.Subject.SubjectImageType_ExclusiveImageTypeAssign;
			}
			else if (ProjectImageType.MaxUses > 0)
			{
				MaxUsesImageTypeAssign += SubjectImage.Subject.SubjectImageType_MaxUsesImageTypeAssign;
			}
		}

		private void OnIsAssignedChanging(bool value)
		{
			// Runs before the new value is stored and only when assigning, so handlers still see
			// IsAssigned as false on this instance.
			if (value && ProjectImageType.IsExclusive)
			{
				ExclusiveImageTypeAssign(this, new Lib.Helpers.EventArgs<SubjectImageType>(this));
			}
		}

		private void OnIsAssignedChanged()
		{
			// Runs after the value is stored, so this image is already included in the count.
			if (IsAssigned && ProjectImageType.MaxUses > 0)
			{
				int usedCount = 0;
				// Counts images, not pairs: an image with this type assigned adds one however many
				// matching entries it holds.
				foreach (SubjectImage img in SubjectImage.Subject.SubjectImages)
				{
					if(img.SubjectImageTypeList.Any(sit => sit.ProjectImageTypeID == this.ProjectImageTypeID && sit.IsAssigned))
					{
						usedCount++;
					}
				}

				// Example: MaxUses 2 and two other images already flagged; assigning a third gives
				// usedCount 3, which is over 2, so the flag is cleared.
				if(usedCount > ProjectImageType.MaxUses)
				{
					// Re-enters the setter. The nested OnIsAssignedChanged skips this block
					// because IsAssigned is now false, but it still submits changes. Control then
					// returns here to show the message.
					IsAssigned = false;
					MessageBox.Show("You have already uesed this image flag the max numbe of times.\n\nYou must remove this flag from another image if you want to use it again.", "Image Flag Limit Reached");
				}

				// Raised even when the assignment was just reverted above.
				MaxUsesImageTypeAssign(this, new Lib.Helpers.EventArgs<SubjectImageType>(this));
			}

			// Every change to IsAssigned, including a revert, saves all pending changes in the
			// whole context at once.
			SubjectImage.Subject.FlowProjectDataContext.SubmitChanges();
		}

		[Column(Storage = "_SubjectImageTypeID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int SubjectImageTypeID
		{
			get { return _SubjectImageTypeID; }
			set
			{
				if (_SubjectImageTypeID != value)
				{
					SendPropertyChanging();
					_SubjectImageTypeID = value;
					SendPropertyChanged("SubjectImageTypeID");
				}
			}
		}

		[Column(Storage = "_SubjectImageID", DbType = "Int NOT NULL")]
		public int SubjectImageID
		{
			get { return _SubjectImageID; }
			set
			{
				if (_SubjectImageID != value)
				{
					// Once the association has been loaded or assigned, the id can only change
					// through the SubjectImage property.
					if (_SubjectImage.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SubjectImageID = value;
					SendPropertyChanged("SubjectImageID");
				}
			}
		}

		[Column(Storage = "_ProjectImageTypeID", DbType = "Int NOT NULL")]
		public int ProjectImageTypeID
		{
			get { return _ProjectImageTypeID; }
			set
			{
				if (_ProjectImageTypeID != value)
				{
					if (_ProjectImageType.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_ProjectImageTypeID = value;
					SendPropertyChanged("ProjectImageTypeID");
				}
			}
		}

		[Column(Storage = "_IsAssigned", DbType = "Bit NOT NULL")]
		public bool IsAssigned
		{
			get { return _IsAssigned; }
			set
			{
				// The hooks run only on a real change, in this order: the changing hook,
				// PropertyChanging, the store, PropertyChanged, then the changed hook.
				if (_IsAssigned != value)
				{
					OnIsAssignedChanging(value);
					SendPropertyChanging();
					_IsAssigned = value;
					SendPropertyChanged("IsAssigned");
					OnIsAssignedChanged();
				}
			}
		}

		[Association(Name = "ProjectImageType_SubjectImageType", Storage = "_ProjectImageType", ThisKey = "ProjectImageTypeID", OtherKey = "ProjectImageTypeID", IsForeignKey = true)]
		public ProjectImageType ProjectImageType
		{
			get { return _ProjectImageType.Entity; }
			set
			{
				ProjectImageType previousValue = _ProjectImageType.Entity;
				// Also proceeds when nothing has been loaded or assigned yet, so a first
				// assignment is recorded even if it equals the current Entity.
				if (previousValue != value || !_ProjectImageType.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (previousValue != null)
					{
						// Detaches from the old type's collection, then attaches to the new one
						// and copies its id. The foreign-key column then matches the association,
						// and null sets it to 0.
						_ProjectImageType.Entity = null;
						previousValue.SubjectImageTypes.Remove(this);
					}
					_ProjectImageType.Entity = value;
					if (value != null)
					{
						value.SubjectImageTypes.Add(this);
						_ProjectImageTypeID = value.ProjectImageTypeID;
					}
					else
					{
						_ProjectImageTypeID = default(int);
					}
					SendPropertyChanged("ProjectImageType");
				}
			}
		}

		[Association(Name = "SubjectImage_SubjectImageType", Storage = "_SubjectImage", ThisKey = "SubjectImageID", OtherKey = "SubjectImageID", IsForeignKey = true)]
		public SubjectImage SubjectImage
		{
			get { return _SubjectImage.Entity; }
			set
			{
				// Same steps as the ProjectImageType setter, here against the SubjectImage side
				// and SubjectImageID.
				SubjectImage previousValue = _SubjectImage.Entity;
				if (previousValue != value || !_SubjectImage.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (previousValue != null)
					{
						_SubjectImage.Entity = null;
						previousValue.SubjectImageTypes.Remove(this);
					}
					_SubjectImage.Entity = value;
					if (value != null)
					{
						value.SubjectImageTypes.Add(this);
						_SubjectImageID = value.SubjectImageID;
					}
					else
					{
						_SubjectImageID = default(int);
					}
					SendPropertyChanged("SubjectImage");
				}
			}
		}

		protected virtual void SendPropertyChanging()
		{
			// Raised with the shared empty-name arguments.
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
		/// Has no Column attribute, so it is not mapped and lives only in memory.
		/// </summary>
		public string ImageFlag { get; set; }
		public bool IsBlackFlag
		{
			get {
				// Null gives false. The comparison ignores case through ToLower, so "Black" or
				// "BLACK" also gives true. Each property below follows the same pattern for its
				// own word.
				if (ImageFlag != null && ImageFlag.ToLower() == "black") return true;
				return false;
			}
		}
		public bool IsBlueFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "blue") return true;
				return false;
			}
		}
		public bool IsGrayFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "gray") return true;
				return false;
			}
		}
		public bool IsOrangeFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "orange") return true;
				return false;
			}
		}
		public bool IsPinkFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "pink") return true;
				return false;
			}
		}
		public bool IsRedFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "red") return true;
				return false;
			}
		}
		public bool IsWhiteFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "white") return true;
				return false;
			}
		}
		public bool IsYellowFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "yellow") return true;
				return false;
			}
		}
		public bool IsCheckFlag
		{
			get {
				if (ImageFlag != null && ImageFlag.ToLower() == "check") return true;
				return false;
			}
		}
	}
}
