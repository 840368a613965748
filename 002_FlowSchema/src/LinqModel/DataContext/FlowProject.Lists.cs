using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext.FlowMaster;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// The project's lists: subjects, images, groups, image types, orders and the values its
	/// subjects hold in the group fields (teacher, grade, class, homeroom, team, coach).
	/// </summary>
	public partial class FlowProject
	{
		private FlowObservableCollection<Group> _groupList;
		private FlowObservableCollection<ProjectImageType> _projectImageTypeList;
		private FlowObservableCollection<ProjectEventTrigger> _projectEventTriggerList;
		private List<string> _selectedGroupImageFlags;
		private bool? _hasMissingImages;

		/// <summary>
		/// Drops the lists built from the previous project context.
		/// </summary>
		private void ResetProjectLists()
		{
			_groupList = null;
			_projectImageTypeList = null;
			_projectEventTriggerList = null;
			_hasMissingImages = null;
			_reportViews = null;
		}

		#region Subjects

		public SubjectObservableCollection SubjectList
		{
			get { return this.FlowProjectDataContext == null ? null : this.FlowProjectDataContext.SubjectList; }
		}

		public FlowObservableCollection<ProjectSubjectField> ProjectSubjectFieldList
		{
			get { return this.FlowProjectDataContext == null ? null : this.FlowProjectDataContext.ProjectSubjectFieldList; }
		}

		public bool HasSubjects
		{
			get { return this.SubjectCount > 0; }
		}

		public int SubjectCount
		{
			get
			{
				if (this.SubjectList != null)
				{
					return this.SubjectList.Count;
				}
				return this.FlowProjectDataContext == null ? 0 : this.FlowProjectDataContext.Subjects.Count();
			}
		}

		/// <summary>
		/// The subjects the subject filter shows, in the view's order.
		/// </summary>
		public List<Subject> GetFilteredSubjectList()
		{
			return this.SubjectList.GetDataGridCollectionViewSubjects().ToList();
		}

		/// <summary>
		/// Set by a merge: only subjects flagged for merge are taken from this project.
		/// </summary>
		public bool AllowFlaggedSubjectMerge { get; set; }

		/// <summary>
		/// The subjects this project passes on when it is merged into another copy.
		/// </summary>
		public List<Subject> SubjectListMerge
		{
			get
			{
				IEnumerable<Subject> subjects = (IEnumerable<Subject>)this.SubjectList ?? this.FlowProjectDataContext.Subjects;
				return this.AllowFlaggedSubjectMerge ? subjects.Where(s => s.FlagForMerge).ToList() : subjects.ToList();
			}
		}

		/// <summary>
		/// Re-reads the field list after a subject was saved, so searches offer its fields.
		/// </summary>
		public void UpdateProjectSubjectFieldListForSearch()
		{
			SendPropertyChanged("ProjectSubjectFieldList");
		}

		public List<string> UniqueTeachers { get { return UniqueFieldValues("Teacher"); } }
		public List<string> UniqueGrades { get { return UniqueFieldValues("Grade"); } }
		public List<string> UniqueClasses { get { return UniqueFieldValues("Class"); } }
		public List<string> UniqueHomerooms { get { return UniqueFieldValues("Homeroom", "Home Room"); } }
		public List<string> UniqueTeams { get { return UniqueFieldValues("Team"); } }
		public List<string> UniqueCoaches { get { return UniqueFieldValues("Coach"); } }

		/// <summary>
		/// The distinct, sorted values the subjects hold in the first of the named fields the
		/// project has; null when it has none of them.
		/// </summary>
		private List<string> UniqueFieldValues(params string[] fieldNames)
		{
			if (this.FlowProjectDataContext == null)
			{
				return null;
			}

			DataTable table = this.FlowProjectDataContext.SubjectDataTable;
			string column = fieldNames.FirstOrDefault(n => table.Columns.Contains(n));
			if (column == null)
			{
				return null;
			}

			return table.Rows.Cast<DataRow>()
				.Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
				.Select(r => r[column].ToString().Trim())
				.Where(v => v.Length > 0)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.OrderBy(v => v)
				.ToList();
		}

		#endregion

		#region Groups

		public FlowObservableCollection<Group> GroupList
		{
			get
			{
				if (_groupList == null && this.FlowProjectDataContext != null)
				{
					_groupList = new FlowObservableCollection<Group>(this.FlowProjectDataContext.Groups);
					foreach (Group group in _groupList)
					{
						if (group.FlowProjectDataContext == null)
						{
							group.FlowProjectDataContext = this.FlowProjectDataContext;
						}
					}
				}
				return _groupList;
			}
		}

		public void RefreshGroupList()
		{
			_groupList = null;
			SendPropertyChanged("GroupList");
			SendPropertyChanged("ShowNewSubjectGroup");
			UpdateSubjectsNoGroup();
		}

		/// <summary>
		/// The group capture shows now.
		/// </summary>
		private Group _currentGroup;

		public Group CurrentGroup
		{
			get { return _currentGroup; }
			set
			{
				_currentGroup = value;
				SendPropertyChanged("CurrentGroup");
			}
		}

		/// <summary>
		/// The group a subject being added joins when it is saved.
		/// </summary>
		private Group _newSubjectGroup;

		public Group NewSubjectGroup
		{
			get { return _newSubjectGroup; }
			set
			{
				_newSubjectGroup = value;
				SendPropertyChanged("NewSubjectGroup");
			}
		}

		/// <summary>
		/// A new subject can be put in a group when the project has groups.
		/// </summary>
		public bool ShowNewSubjectGroup
		{
			get { return this.GroupList != null && this.GroupList.Count > 0; }
		}

		private bool _showNewSubjectGroupNow;

		/// <summary>
		/// Shows the group choice while a subject is being added.
		/// </summary>
		public bool ShowNewSubjectGroupNow
		{
			get { return _showNewSubjectGroupNow; }
			set
			{
				_showNewSubjectGroupNow = value;
				SendPropertyChanged("ShowNewSubjectGroupNow");
			}
		}

		/// <summary>
		/// The subjects in no group, read anew each time (removing a subject from a group does not
		/// call UpdateSubjectsNoGroup).
		/// </summary>
		public List<Subject> SubjectsNoGroup
		{
			get
			{
				if (this.FlowProjectDataContext == null)
					return null;
				HashSet<Guid?> grouped = new HashSet<Guid?>(this.FlowProjectDataContext.GroupSubjects.Select(gs => (Guid?)gs.SubjectGuid));
				IEnumerable<Subject> subjects = (IEnumerable<Subject>)this.SubjectList ?? this.FlowProjectDataContext.Subjects;
				return subjects.Where(s => !grouped.Contains(s.SubjectGuid)).ToList();
			}
		}

		public void UpdateSubjectsNoGroup()
		{
			SendPropertyChanged("SubjectsNoGroup");
		}

		/// <summary>
		/// The flags a group image can carry: a blank choice for none, then the project's flags.
		/// </summary>
		public List<string> SelectedGroupImageFlags
		{
			get
			{
				if (_selectedGroupImageFlags == null)
				{
					UpdateSelectedGroupImageFlags();
				}
				return _selectedGroupImageFlags;
			}
		}

		public List<string> SelectedGroupImageFlagsNoBlank
		{
			get { return this.SelectedGroupImageFlags.Where(f => !String.IsNullOrEmpty(f)).ToList(); }
		}

		/// <summary>
		/// Re-reads the flags from GroupImageFlags, where they are kept separated by ';'.
		/// </summary>
		public void UpdateSelectedGroupImageFlags()
		{
			_selectedGroupImageFlags = new List<string> { "" };
			if (!String.IsNullOrEmpty(this.GroupImageFlags))
			{
				_selectedGroupImageFlags.AddRange(this.GroupImageFlags.Split(';').Where(f => f.Length > 0));
			}
			SendPropertyChanged("SelectedGroupImageFlags");
			SendPropertyChanged("SelectedGroupImageFlagsNoBlank");
		}

		#endregion

		#region Images

		public FlowObservableCollection<SubjectImage> ImageList
		{
			get { return this.FlowProjectDataContext == null ? null : this.FlowProjectDataContext.ImageList; }
		}

		public FlowObservableCollection<ProjectImageType> ProjectImageTypeList
		{
			get
			{
				if (_projectImageTypeList == null && this.FlowProjectDataContext != null)
				{
					_projectImageTypeList = new FlowObservableCollection<ProjectImageType>(this.FlowProjectDataContext.ProjectImageTypes);
				}
				return _projectImageTypeList;
			}
		}

		/// <summary>
		/// The project's event triggers, each given its trigger and trigger type from the master
		/// database so the event triggers panel can show their descriptions.
		/// </summary>
		public FlowObservableCollection<ProjectEventTrigger> ProjectEventTriggerList
		{
			get
			{
				if (_projectEventTriggerList == null && this.FlowProjectDataContext != null && this.FlowMasterDataContext != null)
				{
					_projectEventTriggerList = new FlowObservableCollection<ProjectEventTrigger>(this.FlowProjectDataContext.ProjectEventTriggers);
					foreach (ProjectEventTrigger trigger in _projectEventTriggerList)
					{
						trigger.SetParent(
							this.FlowMasterDataContext.EventTriggerTypes.FirstOrDefault(t => t.EventTriggerTypeID == trigger.EventTriggerTypeID),
							this.FlowMasterDataContext.EventTriggers.FirstOrDefault(t => t.EventTriggerID == trigger.EventTriggerID));
					}
				}
				return _projectEventTriggerList;
			}
		}

		/// <summary>
		/// True when a subject image's file is missing from the image folder.
		/// </summary>
		public bool HasMissingImages
		{
			get
			{
				if (_hasMissingImages == null)
				{
					_hasMissingImages = this.FlowProjectDataContext != null
						&& this.FlowProjectDataContext.SubjectImages.ToList().Any(i => !File.Exists(Path.Combine(this.ImageDirPath, i.ImageFileName)));
				}
				return _hasMissingImages.Value;
			}
		}

		public void RefreshHasMissingImages()
		{
			_hasMissingImages = null;
			SendPropertyChanged("HasMissingImages");
		}

		/// <summary>
		/// True when an unsent order has a product whose image space has no image yet; read anew
		/// each time, as the spaces fill when images are assigned.
		/// </summary>
		public bool HasIncompleteProducts
		{
			get
			{
				return this.FlowProjectDataContext != null
					&& this.FlowProjectDataContext.OrderProductNodes.ToList().Any(n => n.NordaTiaProductNodeType == (int)NordaTiaProductNodeType.Image
						&& n.SubjectImageID == null
						&& n.OrderProduct != null && n.OrderProduct.OrderPackage != null
						&& n.OrderProduct.OrderPackage.LabOrderID == null);
			}
		}

		public void RefreshHasIncompleteProducts()
		{
			SendPropertyChanged("HasIncompleteProducts");
		}

		/// <summary>
		/// The green screen settings a newly assigned image of a green screen project starts with.
		/// </summary>
		public string DefaultGSxml
		{
			get { return new Flow.GreenScreen.Data.SelectionConfiguration().ToXmlStr(); }
		}

		/// <summary>
		/// The default background as a background choice; setting it stores its path.
		/// </summary>
		public GreenScreenBackground DefaultGreenScreenBackgroundObject
		{
			get
			{
				if (String.IsNullOrEmpty(this.DefaultGreenScreenBackground) || this.FlowMasterDataContext == null)
				{
					return null;
				}
				string fileName = Path.GetFileName(this.DefaultGreenScreenBackground);
				return this.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault(b => b.FileName == fileName);
			}
			set
			{
				this.DefaultGreenScreenBackground = (value == null) ? null : value.FullPath;
				SendPropertyChanged("DefaultGreenScreenBackgroundObject");
			}
		}

		/// <summary>
		/// Images sent to the remote image service.
		/// </summary>
		public List<SubjectImage> RemoteImageServiceImageList { get; private set; }

		public void UpdateRemoteImageServiceLists()
		{
			this.RemoteImageServiceImageList = this.FlowProjectDataContext.SubjectImages.Where(i => i.RemoteImageService).ToList();
			SendPropertyChanged("RemoteImageServiceImageList");
		}

		/// <summary>
		/// Re-reads every image's orientation from its file's EXIF data, with progress. An image
		/// whose file cannot be read keeps its orientation.
		/// </summary>
		public void RefreshAllImageExif(NotificationProgressInfo progressInfo)
		{
			List<SubjectImage> images = this.FlowProjectDataContext.SubjectImages.ToList();
			if (progressInfo != null)
			{
				progressInfo.Update("Refreshing image {0} of {1}", 0, images.Count, 1, true);
			}
			foreach (SubjectImage image in images)
			{
				try
				{
					image.UpdateExifOrientation();
				}
				catch (Exception ex)
				{
					logger.Warn("Could not read the orientation of {0}: {1}", image.ImageFileName, ex.Message);
				}
				if (progressInfo != null)
				{
					progressInfo++;
				}
			}
			this.FlowProjectDataContext.SubmitChanges();
			if (progressInfo != null)
			{
				progressInfo.Complete("Done refreshing image data");
			}
		}

		#endregion

		#region Galleries

		public ProjectGallery Gallery
		{
			get { return this.FlowProjectDataContext == null ? null : this.FlowProjectDataContext.ProjectGalleries.FirstOrDefault(); }
		}

		public OnlineGallery OnlineGallery
		{
			get { return this.FlowProjectDataContext == null ? null : this.FlowProjectDataContext.OnlineGalleries.FirstOrDefault(); }
		}

		/// <summary>
		/// Images already in the online gallery.
		/// </summary>
		public int GalleryLiveImageCount
		{
			get { return this.FlowProjectDataContext == null ? 0 : this.FlowProjectDataContext.SubjectImages.Count(i => i.ExistsInOnlineGallery); }
		}

		/// <summary>
		/// Images of the subjects the filter shows that are not in the online gallery yet.
		/// </summary>
		public int GalleryNewImageCountFiltered
		{
			get
			{
				if (this.SubjectList == null)
				{
					return 0;
				}
				return GetFilteredSubjectList().SelectMany(s => s.SubjectImages).Count(i => !i.ExistsInOnlineGallery && !i.IsSuppressed);
			}
		}

		public void UpdateGalleryCounts()
		{
			SendPropertyChanged("GalleryLiveImageCount");
			SendPropertyChanged("GalleryNewImageCountFiltered");
		}

		/// <summary>
		/// Marks an image as sent to the online gallery; its subject goes out with the next merge.
		/// </summary>
		public void UploadedImage(SubjectImage subjectImage)
		{
			subjectImage.ExistsInOnlineGallery = true;
			if (subjectImage.Subject != null)
			{
				subjectImage.Subject.FlagForMerge = true;
			}
			this.FlowProjectDataContext.SubmitChanges();
			UpdateGalleryCounts();
		}

		#endregion

		#region Orders

		public IEnumerable<OrderPackage> AllFlowOrders
		{
			get { return this.FlowProjectDataContext.OrderPackages.ToList(); }
		}

		/// <summary>
		/// Orders that came in from the online gallery.
		/// </summary>
		public IEnumerable<OrderPackage> AllOnlineOrders
		{
			get { return this.FlowProjectDataContext.OrderPackages.Where(o => o.IQOrderID != null).ToList(); }
		}

		public void UpdateListOfOnlineOrders()
		{
			SendPropertyChanged("AllOnlineOrders");
			SendPropertyChanged("OrderPackageCount");
		}

		public int OrderPackageCount
		{
			get { return this.FlowProjectDataContext == null ? 0 : this.FlowProjectDataContext.OrderPackages.Count(); }
		}

		/// <summary>
		/// Removes the manual orders (entered in Flow) and/or the online orders of every subject.
		/// </summary>
		public void ClearAllOrders(bool manualOrders, bool onlineOrders)
		{
			foreach (Subject subject in this.FlowProjectDataContext.Subjects.ToList())
			{
				subject.DeleteOrders(manualOrders, onlineOrders);
			}
			this.FlowProjectDataContext.SubmitChanges();
			RefreshHasIncompleteProducts();
			UpdateListOfOnlineOrders();
		}

		#endregion
	}
}
