using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using NLog;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// The subjects of a project, kept in step with its Subject table. Navigation, the edit grid
	/// and every filter share one view (View, also exposed as DataGridCollectionView): a subject is
	/// shown when it passes the text search, the subject set chosen by the filter panel and the
	/// image filter, each of which can be switched off on its own.
	/// </summary>
	public class SubjectObservableCollection : FlowObservableCollection<Subject>
	{
		static Logger logger = LogManager.GetCurrentClassLogger();

		private readonly FlowProjectDataContext _flowProjectDataContext;

		// Text search: a criterion, and the field to look in (all searchable fields when null).
		private string _filterCriterion;
		private string _filterFieldDesc;

		// Subject set chosen by the filter panel (ids), and the image filter (subject ids owning
		// the chosen images, or the subjects with a missing image file).
		private HashSet<int> _subjectFilter;
		private HashSet<int> _imageFilter;

		private bool _regularFiltersOn = true;
		private bool _imageFiltersOn = true;

		public SubjectObservableCollection(FlowProjectDataContext flowProjectDataContext, IEnumerable<Subject> subjects)
			: base(flowProjectDataContext.Subjects)
		{
			_flowProjectDataContext = flowProjectDataContext;
			Reload(subjects);
			this.CurrentFilterName = "No Filter Set";
			this.DataGridItemProperties = new List<string>(flowProjectDataContext.ProjectSubjectFieldList.Select(f => f.ProjectSubjectFieldDisplayName));
			this.DataGridItemProperties.Add("Formal Name");
		}

		/// <summary>
		/// Replaces the items with the given subjects without touching the table.
		/// </summary>
		internal void Reload(IEnumerable<Subject> subjects)
		{
			Items.Clear();
			foreach (Subject subject in subjects)
			{
				Items.Add(subject);
			}
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			SendPropertyChanged("Count");
			SendPropertyChanged("RecordCount");
			SendPropertyChanged("HasItems");
		}

		#region Properties

		/// <summary>
		/// The view the edit grid shows; the same view navigation uses.
		/// </summary>
		public ListCollectionView DataGridCollectionView
		{
			get { return this.View; }
		}

		/// <summary>
		/// The columns the edit grid offers: the project's subject fields and the formal name.
		/// </summary>
		public List<string> DataGridItemProperties { get; private set; }

		/// <summary>
		/// The project of these subjects; the navigator's search field list reads its fields.
		/// </summary>
		public FlowProject FlowProject
		{
			get { return _flowProjectDataContext.FlowProject; }
		}

		public bool IsSorted
		{
			get { return View.SortDescriptions.Count > 0; }
		}

		/// <summary>
		/// A name for the filter in use, shown to the user with the filter summary.
		/// </summary>
		public string CurrentFilterName { get; set; }

		/// <summary>
		/// "Showing n of m subjects", followed by the filter name while a filter is on.
		/// </summary>
		public string FilterSummary { get; private set; }

		/// <summary>
		/// Raised after Sort has re-sorted the view.
		/// </summary>
		public event EventHandler SortCompleted = delegate { };

		#endregion

		#region Adding and removing

		/// <summary>
		/// Starts a new subject of this project; it joins the list when it is saved.
		/// </summary>
		public override void CreateNew()
		{
			this.NewItem = new Subject(_flowProjectDataContext);
		}

		/// <summary>
		/// Saves the subject being added or edited.
		/// </summary>
		public void SaveCurrent()
		{
			Subject subject = this.CurrentItem;
			if (subject != null)
			{
				subject.Save();
			}
		}

		public override void DeleteCurrent()
		{
			if (this.CurrentItem != null)
			{
				DeleteSubject(this.CurrentItem);
			}
		}

		/// <summary>
		/// Deletes a subject with its orders, images, ticket, group memberships and field data, and
		/// records the deletion so a merge can pass it on to other copies of the project.
		/// </summary>
		public void DeleteSubject(Subject subject)
		{
			logger.Info("Deleting subject: id={0} ticket='{1}'", subject.SubjectID, subject.TicketCode);

			DeletedSubject deletedSubject = new DeletedSubject();
			deletedSubject.SubjectGuid = subject.SubjectGuid;
			deletedSubject.SydevexSubjectID = subject.SydevexSubjectID;
			deletedSubject.TicketCode = subject.TicketCode;
			deletedSubject.DeleteDate = DateTime.Now;
			_flowProjectDataContext.DeletedSubjects.InsertOnSubmit(deletedSubject);

			subject.DeleteOrders();
			subject.PrepareDelete();
			_flowProjectDataContext.GroupSubjects.DeleteAllOnSubmit(_flowProjectDataContext.GroupSubjects.Where(gs => gs.SubjectGuid == subject.SubjectGuid));

			if (this.Contains(subject))
			{
				this.Remove(subject);
			}
			else
			{
				_flowProjectDataContext.Subjects.DeleteOnSubmit(subject);
			}

			_flowProjectDataContext.SubmitChanges();
		}

		/// <summary>
		/// Raises the project's SubjectDataLoaded event.
		/// </summary>
		public void RaiseSubjectDataLoaded()
		{
			_flowProjectDataContext.RaiseSubjectDataLoaded();
		}

		#endregion

		#region Queries

		/// <summary>
		/// Subjects whose field contains the criterion (ignoring case), or equals it when
		/// exactMatch is set. With no field given, every searchable field and the ticket code are
		/// looked in. A null or empty criterion finds nothing.
		/// </summary>
		public IEnumerable<Subject> GetQueryResults(string criterion, bool exactMatch, string fieldDesc)
		{
			return GetQueryResults(this, criterion, exactMatch, fieldDesc);
		}

		/// <summary>
		/// Like GetQueryResults, over the subjects the view shows now.
		/// </summary>
		public IEnumerable<Subject> GetQueryResultsForDataGridItems(string criterion, bool exactMatch, string fieldDesc)
		{
			return GetQueryResults(GetDataGridCollectionViewSubjects(), criterion, exactMatch, fieldDesc);
		}

		/// <summary>
		/// The SubjectIDs of GetQueryResults.
		/// </summary>
		public IEnumerable<int> GetQueryResultIndices(string criterion, bool exactMatch, string fieldDesc)
		{
			return GetQueryResults(criterion, exactMatch, fieldDesc).Select(s => s.SubjectID);
		}

		private IEnumerable<Subject> GetQueryResults(IEnumerable<Subject> subjects, string criterion, bool exactMatch, string fieldDesc)
		{
			if (String.IsNullOrEmpty(criterion))
			{
				return new List<Subject>();
			}

			List<string> fields = SearchFields(fieldDesc);
			return subjects.Where(s => fields.Any(f => Matches(s, f, criterion, exactMatch))).ToList();
		}

		/// <summary>
		/// Subjects a barcode scan names: by the project's scan key field (padded to the scan
		/// length as the subject's barcode is), else by ticket code.
		/// </summary>
		public IEnumerable<Subject> PerformBarcodeLookup(string scan)
		{
			if (String.IsNullOrEmpty(scan))
			{
				return new List<Subject>();
			}

			string value = scan.Trim();
			List<Subject> results = new List<Subject>();
			ProjectSubjectField scanKeyField = _flowProjectDataContext.ScanKeyField;
			if (scanKeyField != null)
			{
				FlowProject flowProject = _flowProjectDataContext.FlowProject;
				int length = (flowProject != null && flowProject.BarcodeScanValueLength.HasValue) ? flowProject.BarcodeScanValueLength.Value : 0;
				results = this.Where(s =>
				{
					string fieldValue = s.GetDataFieldValue(scanKeyField.ProjectSubjectFieldDisplayName);
					return !String.IsNullOrEmpty(fieldValue)
						&& String.Equals(fieldValue.PadLeft(length, '0'), value.PadLeft(length, '0'), StringComparison.OrdinalIgnoreCase);
				}).ToList();
			}

			if (results.Count == 0)
			{
				results = this.Where(s => String.Equals(s.TicketCode, value, StringComparison.OrdinalIgnoreCase)).ToList();
			}

			return results;
		}

		/// <summary>
		/// The subjects the view shows, in its order.
		/// </summary>
		public IEnumerable<Subject> GetDataGridCollectionViewSubjects()
		{
			return View.Cast<Subject>().ToList();
		}

		private List<string> SearchFields(string fieldDesc)
		{
			if (!String.IsNullOrEmpty(fieldDesc))
			{
				ProjectSubjectField field = _flowProjectDataContext.ProjectSubjectFieldList.FirstOrDefault(f => f.ProjectSubjectFieldDisplayName == fieldDesc || f.ProjectSubjectFieldDesc == fieldDesc);
				return new List<string> { field == null ? fieldDesc : field.ProjectSubjectFieldDisplayName };
			}

			List<string> fields = _flowProjectDataContext.ProjectSubjectFieldList
				.Where(f => f.IsSearchableField)
				.Select(f => f.ProjectSubjectFieldDisplayName).ToList();
			if (!fields.Contains("Ticket Code"))
			{
				fields.Add("Ticket Code");
			}
			return fields;
		}

		private static bool Matches(Subject subject, string field, string criterion, bool exactMatch)
		{
			string value = subject.GetDataFieldValue(field);
			if (String.IsNullOrEmpty(value))
			{
				return false;
			}

			return exactMatch
				? String.Equals(value, criterion, StringComparison.OrdinalIgnoreCase)
				: value.IndexOf(criterion, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		#endregion

		#region Filters

		/// <summary>
		/// Applies the filters set now.
		/// </summary>
		public void ApplyFilter()
		{
			ApplyFilter(true, true);
		}

		/// <summary>
		/// Applies the filters set now; the regular filters (search and subject set) and the image
		/// filter can each be dropped, which clears them.
		/// </summary>
		public void ApplyFilter(bool regularFilters = true, bool imageFilters = true)
		{
			_regularFiltersOn = regularFilters;
			_imageFiltersOn = imageFilters;
			if (!regularFilters)
			{
				_filterCriterion = null;
				_filterFieldDesc = null;
				_subjectFilter = null;
			}
			if (!imageFilters)
			{
				_imageFilter = null;
			}
			Refilter();
		}

		/// <summary>
		/// Shows the subjects whose field contains the criterion; a null criterion ends the
		/// search.
		/// </summary>
		public void ApplyFilter(string criterion, string fieldDesc)
		{
			_filterCriterion = criterion;
			_filterFieldDesc = fieldDesc;
			_regularFiltersOn = true;
			Refilter();
		}

		/// <summary>
		/// Shows the subjects that have a value in the given field.
		/// </summary>
		public void ApplyFieldFilter(ProjectSubjectField field)
		{
			if (field == null)
			{
				return;
			}
			FilterOnTheseSubjects(this.Where(s => !String.IsNullOrEmpty(s.GetDataFieldValue(field.ProjectSubjectFieldDisplayName))).ToList());
			this.CurrentFilterName = "Subjects With " + field.ProjectSubjectFieldDisplayName;
			UpdateFilterSummary();
		}

		/// <summary>
		/// Shows the subjects that have an image whose file is missing from the image folder.
		/// </summary>
		public void ApplyMissingImageFilter()
		{
			_imageFilter = new HashSet<int>(this.Where(s => s.SubjectImages.Any(i => !File.Exists(i.ImagePath))).Select(s => s.SubjectID));
			_imageFiltersOn = true;
			Refilter();
			this.CurrentFilterName = "Subjects With Missing Images";
			UpdateFilterSummary();
		}

		/// <summary>
		/// Shows the subjects that own one of the given images.
		/// </summary>
		public void FilterOnTheseImages(IEnumerable<SubjectImage> images)
		{
			_imageFilter = new HashSet<int>(images.Where(i => i != null).Select(i => i.SubjectID));
			_imageFiltersOn = true;
			Refilter();
		}

		/// <summary>
		/// Shows the given subjects (of those the other filters let through).
		/// </summary>
		public void FilterOnTheseSubjects(IEnumerable<Subject> subjects)
		{
			_subjectFilter = new HashSet<int>(subjects.Where(s => s != null).Select(s => s.SubjectID));
			_regularFiltersOn = true;
			Refilter();
		}

		/// <summary>
		/// Keeps only those of the subjects shown now whose SubjectID is given.
		/// </summary>
		public void NarrowFilterByTheseSubjectIDs(IEnumerable<int> subjectIDs)
		{
			HashSet<int> narrowed = new HashSet<int>(subjectIDs);
			if (_subjectFilter != null)
			{
				narrowed.IntersectWith(_subjectFilter);
			}
			_subjectFilter = narrowed;
			_regularFiltersOn = true;
			Refilter();
		}

		/// <summary>
		/// Ends every filter and shows all subjects.
		/// </summary>
		public void ClearFilter()
		{
			_filterCriterion = null;
			_filterFieldDesc = null;
			_subjectFilter = null;
			_imageFilter = null;
			this.CurrentFilterName = "No Filter Set";
			Refilter();
			UpdateFilterSummary();
		}

		/// <summary>
		/// Ends the text search, keeping the other filters.
		/// </summary>
		public void ResetFilterCriterion()
		{
			_filterCriterion = null;
			_filterFieldDesc = null;
			Refilter();
		}

		public void UpdateFilterSummary()
		{
			string summary = "Showing " + View.Count + " of " + this.Count + " subjects";
			if (this.IsFiltered && !String.IsNullOrEmpty(this.CurrentFilterName))
			{
				summary += ": " + this.CurrentFilterName;
			}
			this.FilterSummary = summary;
			SendPropertyChanged("FilterSummary");
			SendPropertyChanged("CurrentFilterName");
		}

		public void RefreshDataGridCollectionView()
		{
			View.Refresh();
			SendPropertyChanged("RecordCount");
		}

		/// <summary>
		/// Takes a column out of the edit grid's list.
		/// </summary>
		public void RemoveDataGridItemProperty(string name)
		{
			this.DataGridItemProperties.Remove(name);
			SendPropertyChanged("DataGridItemProperties");
		}

		/// <summary>
		/// Sorts the view by the given fields. The grid passes its own sort (fromDataGrid true),
		/// which replaces the current one; the sort panel's fields are added in front of it.
		/// </summary>
		public void Sort(SortDescriptionCollection sortDescriptions, bool fromDataGrid)
		{
			Subject current = this.CurrentItem;
			using (View.DeferRefresh())
			{
				if (fromDataGrid)
				{
					View.SortDescriptions.Clear();
				}
				int index = 0;
				foreach (SortDescription sortDescription in sortDescriptions)
				{
					SortDescription bound = new SortDescription(SortPath(sortDescription.PropertyName), sortDescription.Direction);
					View.SortDescriptions.Remove(bound);
					View.SortDescriptions.Insert(fromDataGrid ? View.SortDescriptions.Count : index++, bound);
				}
			}
			if (current != null)
			{
				View.MoveCurrentTo(current);
			}
			SortCompleted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Subject properties sort under their own name; a subject field sorts by its value.
		/// </summary>
		private string SortPath(string name)
		{
			if (typeof(Subject).GetProperty(name) != null)
			{
				return name;
			}
			return "SubjectData[" + name + "].ComparisonValue";
		}

		private void Refilter()
		{
			bool searching = _regularFiltersOn && !String.IsNullOrEmpty(_filterCriterion);
			bool subjectSet = _regularFiltersOn && _subjectFilter != null;
			bool imageSet = _imageFiltersOn && _imageFilter != null;

			if (!searching && !subjectSet && !imageSet)
			{
				View.Filter = null;
			}
			else
			{
				HashSet<int> found = searching ? new HashSet<int>(GetQueryResultIndices(_filterCriterion, false, _filterFieldDesc)) : null;
				HashSet<int> subjects = subjectSet ? _subjectFilter : null;
				HashSet<int> images = imageSet ? _imageFilter : null;
				View.Filter = o =>
				{
					Subject s = o as Subject;
					return s != null
						&& (found == null || found.Contains(s.SubjectID))
						&& (subjects == null || subjects.Contains(s.SubjectID))
						&& (images == null || images.Contains(s.SubjectID));
				};
			}

			SendPropertyChanged("IsFiltered");
			SendPropertyChanged("RecordCount");
			SendPropertyChanged("CurrentOrdinalPosition");
		}

		#endregion
	}
}
