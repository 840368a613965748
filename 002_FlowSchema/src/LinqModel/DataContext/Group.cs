/*
 * A LINQ to SQL row for a group of subjects that raises change events for each mapped column. It
 * also keeps two link tables in step with the group: one joining groups to subjects and one
 * joining groups to group images, both matched on GroupGuid rather than GroupID. The helper
 * methods query, insert, delete and submit through the FlowProjectDataContext held in
 * _flowProjectDataContext, so it must be set before any of them run. Assigning a subject first
 * unlinks it from every group, then links it here. It seeds empty group attributes from the first
 * subject, writes the attributes back into the subject's data fields, and pushes the group's
 * images onto the subject.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System;
namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// With no name given, LINQ to SQL maps the class to a table of the same name.
    /// </summary>
    [Table()]
    public class Group : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// LINQ to SQL uses this constructor when it materializes rows, and Clone uses it too; it
        /// leaves _flowProjectDataContext null, so instances built this way need the
        /// FlowProjectDataContext property set before the link methods are called.
        /// </summary>
        public Group()
        {

        }

        #endregion Constructors

        #region Private fields

        private int _GroupID;

        private string _GroupDesc;

        private string _Attribute1;

        private string _Attribute2;

        private string _Attribute3;

        private string _Attribute4;

        private string _Attribute5;

        /// <summary>
        /// Every link-table lookup matches on this value, and AssignSubject and AssignGroupImage
        /// read it with .Value, so it must be non-null before either is called or an
        /// InvalidOperationException is thrown.
        /// </summary>
        private System.Nullable<System.Guid> _GroupGuid;

        private System.Nullable<System.DateTime> _LastModifyDate;

        private string _ApprovedBy;

        /// <summary>
        /// Held as text of up to 32 characters rather than as a date; ApprovalString concatenates
        /// it unchanged.
        /// </summary>
        private string _ApprovedByDate;

        /// <summary>
        /// Non-nullable, so a new Group starts unapproved (false) and GroupNotApproved starts true.
        /// </summary>
        private bool _IsApproved;

        private string _Line1;

        private string _Line2;

        private string _Line3;

        /// <summary>
        /// Shared by all the query and submit methods below; it is set by the second constructor or
        /// the property, and stays null otherwise.
        /// </summary>
        private FlowProjectDataContext _flowProjectDataContext = null;
        #endregion Private fields

        #region Properties

        /// <summary>
        /// AutoSync.OnInsert makes LINQ to SQL read the database-generated identity back into
        /// _GroupID after an insert, through the storage field, so the setter and its events are
        /// bypassed.
        /// </summary>
        [Column(Storage = "_GroupID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int GroupID
        {
            get
            {
                return this._GroupID;
            }

            set
            {
                // Each setter follows one pattern: it does nothing when the value is unchanged;
                // otherwise it raises PropertyChanging before the write, so the change tracker can
                // record the original values, and then raises PropertyChanged with the property
                // name.
                if ((this._GroupID != value))
                {
                    this.SendPropertyChanging();
                    this._GroupID = value;
                    this.SendPropertyChanged("GroupID");
                }
            }
        }

        [Column(Storage = "_GroupDesc", DbType = "NVarChar(128)")]
        public string GroupDesc
        {
            get
            {
                return this._GroupDesc;
            }

            set
            {
                if ((this._GroupDesc != value))
                {
                    this.SendPropertyChanging();
                    this._GroupDesc = value;
                    this.SendPropertyChanged("GroupDesc");
                }
            }
        }

        [Column(Storage = "_Attribute1", DbType = "NVarChar(128)")]
        public string Attribute1
        {
            get
            {
                return this._Attribute1;
            }

            set
            {
                if ((this._Attribute1 != value))
                {
                    this.SendPropertyChanging();
                    this._Attribute1 = value;
                    this.SendPropertyChanged("Attribute1");
                }
            }
        }

        [Column(Storage = "_Attribute2", DbType = "NVarChar(128)")]
        public string Attribute2
        {
            get
            {
                return this._Attribute2;
            }

            set
            {
                if ((this._Attribute2 != value))
                {
                    this.SendPropertyChanging();
                    this._Attribute2 = value;
                    this.SendPropertyChanged("Attribute2");
                }
            }
        }

        [Column(Storage = "_Attribute3", DbType = "NVarChar(128)")]
        public string Attribute3
        {
            get
            {
                return this._Attribute3;
            }

            set
            {
                if ((this._Attribute3 != value))
                {
                    this.SendPropertyChanging();
                    this._Attribute3 = value;
                    this.SendPropertyChanged("Attribute3");
                }
            }
        }

        [Column(Storage = "_Attribute4", DbType = "NVarChar(128)")]
        public string Attribute4
        {
            get
            {
                return this._Attribute4;
            }

            set
            {
                if ((this._Attribute4 != value))
                {
                    this.SendPropertyChanging();
                    this._Attribute4 = value;
                    this.SendPropertyChanged("Attribute4");
                }
            }
        }

        [Column(Storage = "_Attribute5", DbType = "NVarChar(128)")]
        public string Attribute5
        {
            get
            {
                return this._Attribute5;
            }

            set
            {
                if ((this._Attribute5 != value))
                {
                    this.SendPropertyChanging();
                    this._Attribute5 = value;
                    this.SendPropertyChanged("Attribute5");
                }
            }
        }

        [Column(Storage = "_GroupGuid", DbType = "UniqueIdentifier")]
        public System.Nullable<System.Guid> GroupGuid
        {
            get
            {
                return this._GroupGuid;
            }

            set
            {
                // Nullable equality is lifted here, so setting null over null raises no events,
                // while null to a Guid, or the reverse, counts as a change.
                if ((this._GroupGuid != value))
                {
                    this.SendPropertyChanging();
                    this._GroupGuid = value;
                    this.SendPropertyChanged("GroupGuid");
                }
            }
        }

        [Column(Storage = "_LastModifyDate", DbType = "DateTime")]
        public System.Nullable<System.DateTime> LastModifyDate
        {
            get
            {
                return this._LastModifyDate;
            }

            set
            {
                if ((this._LastModifyDate != value))
                {
                    this.SendPropertyChanging();
                    this._LastModifyDate = value;
                    this.SendPropertyChanged("LastModifyDate");
                }
            }
        }

        [Column(Storage = "_ApprovedBy", DbType = "NVarChar(128)")]
        public string ApprovedBy
        {
            get
            {
                return this._ApprovedBy;
            }

            set
            {
                if ((this._ApprovedBy != value))
                {
                    this.SendPropertyChanging();
                    this._ApprovedBy = value;
                    this.SendPropertyChanged("ApprovedBy");
                }
            }
        }

        [Column(Storage = "_ApprovedByDate", DbType = "NVarChar(32)")]
        public string ApprovedByDate
        {
            get
            {
                return this._ApprovedByDate;
            }

            set
            {
                if ((this._ApprovedByDate != value))
                {
                    this.SendPropertyChanging();
                    this._ApprovedByDate = value;
                    this.SendPropertyChanged("ApprovedByDate");
                }
            }
        }

        [Column(Storage = "_IsApproved", DbType = "Bit NOT NULL")]
        public bool IsApproved
        {
            get
            {
                return this._IsApproved;
            }

            set
            {
                if ((this._IsApproved != value))
                {
                    this.SendPropertyChanging();
                    this._IsApproved = value;
                    this.SendPropertyChanged("IsApproved");
                }
            }
        }

        [Column(Storage = "_Line1", DbType = "NVarChar(128)")]
        public string Line1
        {
            get
            {
                return this._Line1;
            }

            set
            {
                if ((this._Line1 != value))
                {
                    this.SendPropertyChanging();
                    this._Line1 = value;
                    this.SendPropertyChanged("Line1");
                }
            }
        }

        [Column(Storage = "_Line2", DbType = "NVarChar(128)")]
        public string Line2
        {
            get
            {
                return this._Line2;
            }

            set
            {
                if ((this._Line2 != value))
                {
                    this.SendPropertyChanging();
                    this._Line2 = value;
                    this.SendPropertyChanged("Line2");
                }
            }
        }

        [Column(Storage = "_Line3", DbType = "NVarChar(128)")]
        public string Line3
        {
            get
            {
                return this._Line3;
            }

            set
            {
                if ((this._Line3 != value))
                {
                    this.SendPropertyChanging();
                    this._Line3 = value;
                    this.SendPropertyChanged("Line3");
                }
            }
        }

        #endregion Properties

        #region Databinding Interfaces

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The changing event always carries the shared args with an empty property name, so
        /// handlers cannot tell which property is about to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// A new args object is created for each call; UpdateGroup and UpdateGroupImages also call
        /// this for read-only or unchanged properties, to make bindings refresh.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Databinding Interfaces

        /// <summary>
        /// The setter raises no events; AssignSubject uses it to give groups fetched from the
        /// Groups table this group's context when they have none.
        /// </summary>
        public FlowProjectDataContext FlowProjectDataContext
        {
            get { return _flowProjectDataContext; }
            set { _flowProjectDataContext = value; }
        }

        #region Methods

        public Group(FlowProjectDataContext flowProjectDataContext)
        {
            _flowProjectDataContext = flowProjectDataContext;
        }

        /// <summary>
        /// For example, a GroupDesc of "Blue" gives "Move Subject To... Blue"; a null description
        /// leaves only the prefix.
        /// </summary>
        public string MoveSubjectText
        {
            get { return "Move Subject To... " + this._GroupDesc; }
        }

        /// <summary>
        /// It has no setter, and the IsApproved setter does not announce it, so UpdateGroup raises
        /// its change event explicitly.
        /// </summary>
        public bool GroupNotApproved
        {
            get
            {
                if (this.IsApproved)
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// Null ApprovedBy or ApprovedByDate values concatenate as empty strings, giving "Approved
        /// By:  On " when both are null.
        /// </summary>
        public string ApprovalString
        {
            get
            {
                return "Approved By: " + this.ApprovedBy + " On " + this.ApprovedByDate;
            }
        }
        /// <summary>
        /// Reassigned on every read of Subjects, so it holds the last result only and serves as no
        /// cache.
        /// </summary>
        private List<Subject> _subjects { get; set; }
        /// <summary>
        /// It filters the link rows by this group's GroupGuid, then finds each linked subject in
        /// SubjectList by SubjectGuid and skips links whose subject is not found. A new list is
        /// built on each read, so adding to or removing from the returned list changes nothing
        /// stored.
        /// </summary>
        public List<Subject> Subjects
        {
            get
            {
                _subjects = new List<Subject>();
                foreach (GroupSubject gs in _flowProjectDataContext.GroupSubjects.Where(gs => gs.GroupGuid == _GroupGuid))
                {
                    // SubjectList is searched once per link row, so the cost grows with links
                    // times subjects.
                    Subject sub = _flowProjectDataContext.SubjectList.FirstOrDefault(su => su.SubjectGuid == gs.SubjectGuid);
                    if (sub != null)
                    {
                        _subjects.Add(sub);
                    }
                }
                return this._subjects;
            }
        }

        private List<GroupImage> _groupImages { get; set; }
        /// <summary>
        /// Built the same way as Subjects: link rows for this GroupGuid are resolved against
        /// GroupImageList, missing images are skipped, and a new list is returned on each read.
        /// </summary>
        public List<GroupImage> GroupImages
        {
            get
            {
                _groupImages = new List<GroupImage>();
                foreach (GroupGroupImage gi in _flowProjectDataContext.GroupGroupImages.Where(gi => gi.GroupGuid == _GroupGuid))
                {
                    GroupImage gImage = _flowProjectDataContext.GroupImageList.FirstOrDefault(gig => gig.GroupImageGuid == gi.GroupImageGuid);
                    if (gImage != null)
                    {
                        _groupImages.Add(gImage);
                    }
                }
                return this._groupImages;
            }
        }

        /// <summary>
        /// Does nothing when a link between this group and the image already exists, so repeat
        /// calls are harmless; otherwise it inserts the link, submits it at once, and spreads the
        /// group's images to every member subject.
        /// </summary>
        public void AssignGroupImage(GroupImage gImage)
        {
            if (!_flowProjectDataContext.GroupGroupImages.Any(ggi => ggi.GroupGuid == this._GroupGuid && ggi.GroupImageGuid == gImage.GroupImageGuid))
            {                
                GroupGroupImage ggi = new GroupGroupImage();
                ggi.GroupImageGuid = gImage.GroupImageGuid.Value;
                ggi.GroupGuid = this._GroupGuid.Value;
                _flowProjectDataContext.GroupGroupImages.InsertOnSubmit(ggi);
                // Set after InsertOnSubmit but before SubmitChanges, so the timestamp is still
                // written by the same insert.
                ggi.LastModifyDate = System.DateTime.Now;
                this.LastModifyDate = System.DateTime.Now;
                // Submitted at once, so the new link is visible to the GroupGroupImages query that
                // UpdateGroupSubjects runs through AddImagesToSubject.
                _flowProjectDataContext.SubmitChanges();
                this.SendPropertyChanged("GroupImages");
                // Re-adds every image of the group to every subject in it, not only the new image.
                UpdateGroupSubjects();
            }
        }

        /// <summary>
        /// Moves a subject into this group. A null subject is ignored, and the subject's link to
        /// any group, including this one, is removed before a new link is inserted.
        /// </summary>
        public void AssignSubject(Subject sub)
        {
            if (sub == null)
                return;
            // If the subject already belongs to this group, that link is deleted and submitted
            // here as well, so the check below finds no link and the subject is linked again, with
            // its images re-pushed and its data fields rewritten.
            foreach (GroupSubject grpSub in _flowProjectDataContext.GroupSubjects.Where(gs => gs.SubjectGuid == sub.SubjectGuid))
            {
                Group grpg = _flowProjectDataContext.Groups.FirstOrDefault(ggg => ggg.GroupGuid == grpSub.GroupGuid);
                if (grpg != null)
                {
                    // Groups loaded from the Groups table may have been built with the
                    // parameterless constructor, and RemoveSubject would then dereference a null
                    // context, so the group is given this group's context first.
                    if (grpg.FlowProjectDataContext == null)
                        grpg.FlowProjectDataContext = _flowProjectDataContext;
                    grpg.RemoveSubject(sub);
                }
            }
            if (!_flowProjectDataContext.GroupSubjects.Any(gs => gs.GroupGuid == this._GroupGuid && gs.SubjectGuid == sub.SubjectGuid))
            {
                GroupSubject gSub = new GroupSubject();
                gSub.SubjectGuid = sub.SubjectGuid.Value;
                gSub.GroupGuid = this._GroupGuid.Value;
                gSub.LastModifyDate = System.DateTime.Now;
                LastModifyDate = System.DateTime.Now;
                _flowProjectDataContext.GroupSubjects.InsertOnSubmit(gSub);
                // Images are pushed onto the subject while the new link is still only pending.
                AddImagesToSubject(sub);
                // The pending link is not yet submitted, so Subjects, which queries the link
                // table, counts 0 only when this is the group's first subject. Only then, and only
                // for a named group, are empty attributes seeded from the subject.
                if (!string.IsNullOrEmpty(this.GroupDesc) && this.Subjects.Count == 0)
                {
                    if (string.IsNullOrEmpty(Attribute1))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Class"))
                        {
                            // The field value is cast with as, so a non-string value leaves the
                            // attribute null.
                            if (sub.SubjectData["Class"].Value != null)
                                Attribute1 = sub.SubjectData["Class"].Value as string;
                        }
                    }
                    if (string.IsNullOrEmpty(Attribute2))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Teacher"))
                        {
                            if (sub.SubjectData["Teacher"].Value != null)
                                Attribute2 = sub.SubjectData["Teacher"].Value as string;
                        }
                    }
                    if (string.IsNullOrEmpty(Attribute3))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Homeroom"))
                        {
                            if (sub.SubjectData["Homeroom"].Value != null)
                                Attribute3 = sub.SubjectData["Homeroom"].Value as string;
                        }
                    }
                    // This runs only if the "Homeroom" field gave no value, trying the "Home Room"
                    // display name instead.
                    if (string.IsNullOrEmpty(Attribute3))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Home Room"))
                        {
                            if (sub.SubjectData["Home Room"].Value != null)
                                Attribute3 = sub.SubjectData["Home Room"].Value as string;
                        }
                    }
                    if (string.IsNullOrEmpty(Attribute4))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Team"))
                        {
                            if (sub.SubjectData["Team"].Value != null)
                                Attribute4 = sub.SubjectData["Team"].Value as string;
                        }
                    }
                    // Attribute4 takes the first non-empty value found under the display names
                    // "Team", "Team Name" and "TeamName", in that order.
                    if (string.IsNullOrEmpty(Attribute4))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Team Name"))
                        {
                            if (sub.SubjectData["Team Name"].Value != null)
                                Attribute4 = sub.SubjectData["Team Name"].Value as string;
                        }
                    }
                    if (string.IsNullOrEmpty(Attribute4))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "TeamName"))
                        {
                            if (sub.SubjectData["TeamName"].Value != null)
                                Attribute4 = sub.SubjectData["TeamName"].Value as string;
                        }
                    }
                    if (string.IsNullOrEmpty(Attribute5))
                    {
                        if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Coach"))
                        {
                            if (sub.SubjectData["Coach"].Value != null)
                                Attribute5 = sub.SubjectData["Coach"].Value as string;
                        }
                    }

                }
                // Example: an empty group has Attribute1 null and its first subject has Class
                // "3B", so Attribute1 becomes "3B" and "3B" is written back. A later subject with
                // Class "4A" is overwritten with "3B", because these writes happen for every
                // assigned subject, even when the attribute is null.
                if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Class"))
                {
                    sub.SubjectData["Class"].Value = this.Attribute1;
                }
                if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Teacher"))
                {
                    sub.SubjectData["Teacher"].Value = this.Attribute2;
                }
                if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Homeroom"))
                {
                    sub.SubjectData["Homeroom"].Value = this.Attribute3;
                }
                if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Home Room"))
                {
                    sub.SubjectData["Home Room"].Value = this.Attribute3;
                }
                // Unlike the seeding above, which matched display names for team, this write-back
                // matches a field whose ProjectSubjectFieldDesc is "Team"; the "Team Name" and
                // "TeamName" fields are not written.
                if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Team"))
                {
                    sub.SubjectData["Team"].Value = this.Attribute4;
                }
                if (_flowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDesc == "Coach"))
                {
                    sub.SubjectData["Coach"].Value = this.Attribute5;
                }
                // The field writes above reach storage only through the subject's own save.
                sub.SaveSubjectData();
                foreach (GroupImage gImage in GroupImages)
                {
                    AssignGroupImage(gImage);
                }
                // This one submit sends the pending link insert and the group's changed attributes
                // and LastModifyDate together.
                _flowProjectDataContext.SubmitChanges();
                this.SendPropertyChanged("Subjects");

                // Called after the submit, so the new link is already in the database when the
                // project updates its state.
                _flowProjectDataContext.FlowProject.UpdateSubjectsNoGroup();

            }
        }

        /// <summary>
        /// Raises change events without changing any value, so bindings re-read the approval and
        /// line properties after an outside change.
        /// </summary>
        public void UpdateGroup()
        {
            this.SendPropertyChanged("GroupNotApproved");
            this.SendPropertyChanged("IsApproved");
            this.SendPropertyChanged("Line1");
            this.SendPropertyChanged("Line2");
            this.SendPropertyChanged("Line3");
        }

        /// <summary>
        /// The subject must not be null, since its SubjectGuid is read inside the query. The link
        /// is looked up twice, and the null check covers the row being gone by the second lookup.
        /// </summary>
        public void RemoveSubject(Subject sub)
        {
            if (_flowProjectDataContext.GroupSubjects.Any(gs => gs.GroupGuid == this._GroupGuid && gs.SubjectGuid == sub.SubjectGuid))
            {
                GroupSubject gSub = _flowProjectDataContext.GroupSubjects.FirstOrDefault(gs => gs.GroupGuid == this._GroupGuid && gs.SubjectGuid == sub.SubjectGuid);
                if (gSub != null)
                {
                    // The group's images are detached while the link still exists; the subject's
                    // data fields copied from the group are left as they are.
                    RemoveImagesFromSubject(sub);
                    _flowProjectDataContext.GroupSubjects.DeleteOnSubmit(gSub);
                    LastModifyDate = System.DateTime.Now;
                    // Each removal is submitted on its own, so moving a subject out of several
                    // groups in AssignSubject costs one round trip per group.
                    _flowProjectDataContext.SubmitChanges();
                    SendPropertyChanged("Subjects");
                }
            }
        }
        /// <summary>
        /// Detaches the image from every subject in the group, then deletes and submits the link;
        /// an image not linked to this group is ignored.
        /// </summary>
        public void RemoveGroupImage(GroupImage gi)
        {
            if (_flowProjectDataContext.GroupGroupImages.Any(ggi => ggi.GroupGuid == this._GroupGuid && ggi.GroupImageGuid == gi.GroupImageGuid))
            {
                GroupGroupImage ggi = _flowProjectDataContext.GroupGroupImages.FirstOrDefault(g => g.GroupGuid == this._GroupGuid && g.GroupImageGuid == gi.GroupImageGuid);
                if (ggi != null)
                {
                    // This must run before the delete is submitted, while Subjects still lists the
                    // group's members; detaching goes by the image's file name.
                    RemoveImageFromAllSubjects(gi);
                    _flowProjectDataContext.GroupGroupImages.DeleteOnSubmit(ggi);
                    LastModifyDate = System.DateTime.Now;
                    _flowProjectDataContext.SubmitChanges();
                    SendPropertyChanged("GroupImages");
                }
            }
        }

        /// <summary>
        /// Re-applies all of this group's images to every member subject, for example after a new
        /// image link is saved.
        /// </summary>
        public void UpdateGroupSubjects()
        {
            foreach (Subject sub in this.Subjects)
            {
                AddImagesToSubject(sub);
            }
        }

        /// <summary>
        /// Copies the group's attributes into each member subject's data fields and saves each
        /// subject, without submitting the context. Here every field is matched on
        /// ProjectSubjectFieldDesc from ProjectSubjectFieldList, whereas AssignSubject matches the
        /// homeroom fields on display name.
        /// </summary>
        public void UpdateGroupSubjectsData()
        {
            foreach (Subject sub in this.Subjects)
            {
                if (FlowProjectDataContext.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Class"))
                {
                    sub.SubjectData["Class"].Value = this.Attribute1;
                }
                if (FlowProjectDataContext.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Teacher"))
                {
                    sub.SubjectData["Teacher"].Value = this.Attribute2;
                }
                if (FlowProjectDataContext.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Homeroom"))
                {
                    sub.SubjectData["Homeroom"].Value = this.Attribute3;
                }
                if (FlowProjectDataContext.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Home Room"))
                {
                    sub.SubjectData["Home Room"].Value = this.Attribute3;
                }
                if (FlowProjectDataContext.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Team"))
                {
                    sub.SubjectData["Team"].Value = this.Attribute4;
                }
                if (FlowProjectDataContext.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Coach"))
                {
                    sub.SubjectData["Coach"].Value = this.Attribute5;
                }
                sub.SaveSubjectData();
            }

        }

        /// <summary>
        /// Uses Subjects, so only subjects whose link rows still exist have the image detached.
        /// </summary>
        private void RemoveImageFromAllSubjects(GroupImage g)
        {
            foreach (Subject sub in this.Subjects)
            {
                sub.DetachImage(g.ImageFileName);
            }
        }

        /// <summary>
        /// Detaches by file name every image linked to this group; link rows whose image is missing
        /// from GroupImageList are skipped.
        /// </summary>
        private void RemoveImagesFromSubject(Subject s)
        {
            foreach (GroupGroupImage gi in _flowProjectDataContext.GroupGroupImages.Where(gi => gi.GroupGuid == this._GroupGuid))
            {
                GroupImage gImage = _flowProjectDataContext.GroupImageList.FirstOrDefault(gig => gig.GroupImageGuid == gi.GroupImageGuid);
                if (gImage != null)
                {
                    s.DetachImage(gImage.ImageFileName);
                }
            }
        }

        /// <summary>
        /// Passes the login ID of the master data context along with each image, for the subject's
        /// own image assignment.
        /// </summary>
        private void AddImagesToSubject(Subject s)
        {
            foreach (GroupGroupImage gi in _flowProjectDataContext.GroupGroupImages.Where(gi => gi.GroupGuid == this._GroupGuid))
            {
                GroupImage gImage = _flowProjectDataContext.GroupImageList.FirstOrDefault(gig => gig.GroupImageGuid == gi.GroupImageGuid);
                if (gImage != null)
                {
                    s.AssignGroupImage(gImage, _flowProjectDataContext.FlowMasterDataContext.LoginID);
                }
            }
        }
        /// <summary>
        /// Copies the column values, sharing GroupGuid so the copy resolves the same link rows, but
        /// not GroupID, LastModifyDate or the context. The copy therefore needs
        /// FlowProjectDataContext set before its link members are used.
        /// </summary>
        internal Group Clone()
        {
            Group grp = new Group();
            grp.GroupGuid = this.GroupGuid;
            grp.GroupDesc = this.GroupDesc;
            grp.Attribute1 = this.Attribute1;
            grp.Attribute2 = this.Attribute2;
            grp.Attribute3 = this.Attribute3;
            grp.Attribute4 = this.Attribute4;
            grp.Attribute5 = this.Attribute5;
            grp.Line1 = this.Line1;
            grp.Line2 = this.Line2;
            grp.Line3 = this.Line3;
            grp.IsApproved = this.IsApproved;
            grp.ApprovedBy = this.ApprovedBy ;
            grp.ApprovedByDate = this.ApprovedByDate;
            return grp;
        }

        /// <summary>
        /// Raises change events only; no data is reloaded here, and GroupImages rebuilds its list
        /// on the next read.
        /// </summary>
        public void UpdateGroupImages()
        {
            SendPropertyChanged("GroupImages");
            SendPropertyChanged("Line1");
            SendPropertyChanged("Line2");
            SendPropertyChanged("Line3");
        }
        #endregion Methods
        /// <summary>
        /// Shared by every instance, so SendPropertyChanging creates no new object per change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
    }
}
