/*
 * Represents one subject as a LINQ to SQL entity mapped to a table, and links its child images and
 * orders with their back-references kept in sync. Its per-project field values live in a
 * SubjectDataCollection mirrored to a row of the context's SubjectDataTable, matched by SubjectID.
 * Most members share lazily built caches (image lists, option lists, data, row, order and ticket)
 * that stay stale until a refresh method clears them. A new subject goes through InitializeNew and
 * then Save, which submits first to get its database ID and then creates its data row; a loaded
 * subject needs Initialize or an assigned context before its data is read. On top of this sit
 * image assignment and removal, order packages and catalog options, package summary text, and XML
 * records for orders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Core;
using NLog;
using Flow.Lib;
using Flow.Lib.Helpers;
using IE = System.Collections.IEnumerable;
using S = Flow.Schema.LinqModel.DataContext.Subject;
using SI = Flow.Schema.LinqModel.DataContext.SubjectImage;
using SIT = Flow.Schema.LinqModel.DataContext.SubjectImageType;
using GS = Flow.GreenScreen.Renderer.GreenScreenCache;
using Flow.Lib.Objects;

namespace Flow.Schema.LinqModel.DataContext
{
    [Table]
    public class Subject : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared args object with an empty property name serves every changing notification,
        /// so SendPropertyChanging allocates nothing and listeners learn only that some property is
        /// about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private void OnLoaded()
        {
        }

        /// <summary>
        /// Passing attach and detach callbacks to each EntitySet makes adding or removing a child
        /// set that child's Subject back-reference, so both sides of the association agree.
        /// </summary>
        public Subject()
        {
            this._SubjectImages = new EntitySet<SubjectImage>(new Action<SubjectImage>(this.attach_SubjectImages), new Action<SubjectImage>(this.detach_SubjectImages));
            this._SubjectOrders = new EntitySet<SubjectOrder>(new Action<SubjectOrder>(this.attach_SubjectOrders), new Action<SubjectOrder>(this.detach_SubjectOrders));
        }

        private int _SubjectID;

        private System.Nullable<System.Guid> _FlowProjectGuid;

        private System.Nullable<System.Guid> _SubjectGuid;

        private System.DateTime _DateCreated;

        private System.Nullable<System.DateTime> _DateModified;

        private bool _FlagForMerge;

        private bool _Ready;

        private bool _Exclude;

        private string _SydevexSubjectID;

        private bool _ReSydevex;

        private EntitySet<SubjectImage> _SubjectImages;

        private EntitySet<SubjectOrder> _SubjectOrders;

        /// <summary>
        /// Identity key filled in by the database; AutoSync.OnInsert copies the new value back into
        /// this property during the SubmitChanges that inserts the row, which Save depends on
        /// before it creates the data row.
        /// </summary>
        [Column(Storage = "_SubjectID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int SubjectID
        {
            get
            {
                return this._SubjectID;
            }
            set
            {
                if ((this._SubjectID != value))
                {
                    this.SendPropertyChanging();
                    this._SubjectID = value;
                    this.SendPropertyChanged("SubjectID");
                }
            }
        }

        [Column(Storage = "_FlowProjectGuid", DbType = "UniqueIdentifier")]
        public System.Nullable<System.Guid> FlowProjectGuid
        {
            get
            {
                return this._FlowProjectGuid;
            }
            set
            {
                if ((this._FlowProjectGuid != value))
                {
                    this.SendPropertyChanging();
                    this._FlowProjectGuid = value;
                    this.SendPropertyChanged("FlowProjectGuid");
                }
            }
        }

        [Column(Storage = "_SubjectGuid", DbType = "UniqueIdentifier")]
        public System.Nullable<System.Guid> SubjectGuid
        {
            get
            {
                return this._SubjectGuid;
            }
            set
            {
                if ((this._SubjectGuid != value))
                {
                    this.SendPropertyChanging();
                    this._SubjectGuid = value;
                    this.SendPropertyChanged("SubjectGuid");
                }
            }
        }

        /// <summary>
        /// Not nullable; InitializeNew and Save set it to the local time when a new subject is
        /// created and saved.
        /// </summary>
        [Column(Storage = "_DateCreated", DbType = "DateTime NOT NULL")]
        public System.DateTime DateCreated
        {
            get
            {
                return this._DateCreated;
            }
            set
            {
                if ((this._DateCreated != value))
                {
                    this.SendPropertyChanging();
                    this._DateCreated = value;
                    this.SendPropertyChanged("DateCreated");
                }
            }
        }

        [Column(Storage = "_DateModified", DbType = "DateTime")]
        public System.Nullable<System.DateTime> DateModified
        {
            get
            {
                return this._DateModified;
            }
            set
            {
                if ((this._DateModified != value))
                {
                    this.SendPropertyChanging();
                    this._DateModified = value;
                    this.SendPropertyChanged("DateModified");
                }
            }
        }

        [Column(Storage = "_FlagForMerge", DbType = "Bit NOT NULL")]
        public bool FlagForMerge
        {
            get
            {
                return this._FlagForMerge;
            }
            set
            {
                if ((this._FlagForMerge != value))
                {
                    this.SendPropertyChanging();
                    this._FlagForMerge = value;
                    this.SendPropertyChanged("FlagForMerge");
                }
            }
        }

        [Column(Storage = "_Ready", DbType = "Bit NOT NULL")]
        public bool Ready
        {
            get
            {
                return this._Ready;
            }
            set
            {
                if ((this._Ready != value))
                {
                    this.SendPropertyChanging();
                    this._Ready = value;
                    this.SendPropertyChanged("Ready");
                }
            }
        }

        [Column(Storage = "_Exclude", DbType = "Bit NOT NULL")]
        public bool Exclude
        {
            get
            {
                return this._Exclude;
            }
            set
            {
                if ((this._Exclude != value))
                {
                    this.SendPropertyChanging();
                    this._Exclude = value;
                    this.SendPropertyChanged("Exclude");
                }
            }
        }

        [Column(Storage = "_SydevexSubjectID", DbType = "NVarChar(128)")]
        public string SydevexSubjectID
        {
            get
            {
                return this._SydevexSubjectID;
            }
            set
            {
                if ((this._SydevexSubjectID != value))
                {
                    this.SendPropertyChanging();
                    this._SydevexSubjectID = value;
                    this.SendPropertyChanged("SydevexSubjectID");
                }
            }
        }

        /// <summary>
        /// Set to true by Save, SaveSubjectData and package summary changes whenever
        /// SydevexSubjectID is non-empty; it is never cleared here.
        /// </summary>
        [Column(Storage = "_ReSydevex", DbType = "Bit NOT NULL")]
        public bool ReSydevex
        {
            get
            {
                return this._ReSydevex;
            }
            set
            {
                if ((this._ReSydevex != value))
                {
                    this.SendPropertyChanging();
                    this._ReSydevex = value;
                    this.SendPropertyChanged("ReSydevex");
                }
            }
        }

        /// <summary>
        /// The setter calls Assign, which replaces the set's contents with the given items rather
        /// than swapping the set object, so the attach and detach callbacks still run.
        /// </summary>
        [Association(Name = "Subject_SubjectImage", Storage = "_SubjectImages", ThisKey = "SubjectID", OtherKey = "SubjectID")]
        public EntitySet<SubjectImage> SubjectImages
        {
            get
            {
                return this._SubjectImages;
            }
            set
            {
                this._SubjectImages.Assign(value);
            }
        }

        [Association(Name = "Subject_SubjectOrder", Storage = "_SubjectOrders", ThisKey = "SubjectID", OtherKey = "SubjectID")]
        public EntitySet<SubjectOrder> SubjectOrders
        {
            get
            {
                return this._SubjectOrders;
            }
            set
            {
                this._SubjectOrders.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before each stored field changes; LINQ to SQL change tracking listens to this
        /// event, so setters must call it before assigning.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// A new args object is built for each call, carrying the name of the property that
        /// changed.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs when an image is added to SubjectImages; it raises the changing event first so the
        /// tracker records this subject as modified.
        /// </summary>
        private void attach_SubjectImages(SubjectImage entity)
        {
            this.SendPropertyChanging();
            entity.Subject = this;
        }

        private void detach_SubjectImages(SubjectImage entity)
        {
            this.SendPropertyChanging();
            entity.Subject = null;
        }

        private void attach_SubjectOrders(SubjectOrder entity)
        {
            this.SendPropertyChanging();
            entity.Subject = this;
        }

        private void detach_SubjectOrders(SubjectOrder entity)
        {
            this.SendPropertyChanging();
            entity.Subject = null;
        }

        /// <summary>
        /// The fields from here on are not mapped to columns; they are caches and links that are
        /// built on first use and reset by the refresh and initialize methods.
        /// </summary>
        private FlowObservableCollection<OrderImageOption> _orderImageOptionList;

        private FlowObservableCollection<OrderSubjectOrderOption> _subjectOrderOptionList;

        private FlowProjectDataContext _flowProjectDataContext;

        private DataRow _subjectDataRow;

        private SubjectDataCollection _subjectData;

        private FlowObservableCollection<SubjectImage> _imageList;

        private FlowObservableCollection<SubjectImage> _imageListNoGroups;

        private List<SubjectImage> _filteredImageList;

        private SubjectOrder _subjectOrder;

        private string _barcodeFieldValue;

        private SubjectTicket _subjectTicket;

        /// <summary>
        /// Runs the parameterless constructor first so both EntitySets exist, then marks the
        /// subject as new and builds empty field data for the given context.
        /// </summary>
        public Subject(FlowProjectDataContext flowProjectDataContext)
            : this()
        {
            InitializeNew(flowProjectDataContext);
        }

        /// <summary>
        /// Creates an unsaved subject in the project's data context; nothing is written to the
        /// database until Save runs.
        /// </summary>
        public static S CreateNewSubject(FlowProject flowProject)
        {
            return new S().InitializeNew(flowProject.FlowProjectDataContext);
        }

        /// <summary>
        /// The dataRow argument reaches InitializeNew, but that method does not read it; field
        /// values still start empty.
        /// </summary>
        public static S CreateNewSubject(FlowProject flowProject, DataRow dataRow)
        {
            S newStudent = new S();
            newStudent.InitializeNew(flowProject.FlowProjectDataContext, dataRow);
            return newStudent;
        }

        /// <summary>
        /// True when any one of six boolean fields (Teacher, Staff, Director, Assistant Director,
        /// Assistant Teacher, Primary Teacher) holds "true" in any letter case or "1"; a missing
        /// field is skipped and any exception gives false.
        /// </summary>
        public bool IsTeacher
        {
            get
            {
                try
                {
                    // Each test needs all three checks in turn: the field exists, its type is
                    // bool, and its value text matches; a field of another type never counts even
                    // when its value reads "true".
                    if (SubjectData["Teacher"] != null && SubjectData["Teacher"].FieldType == typeof(bool) && (SubjectData["Teacher"].Value.ToString().ToLower() == "true" || SubjectData["Teacher"].Value.ToString() == "1"))
                        return true;

                    if (SubjectData["Staff"] != null && SubjectData["Staff"].FieldType == typeof(bool) && ((SubjectData["Staff"].Value.ToString().ToLower() == "true") || SubjectData["Staff"].Value.ToString() == "1"))
                        return true;

                    if (SubjectData["Director"] != null && SubjectData["Director"].FieldType == typeof(bool) && (SubjectData["Director"].Value.ToString().ToLower() == "true" || SubjectData["Director"].Value.ToString() == "1"))
                        return true;

                    if (SubjectData["Assistant Director"] != null && SubjectData["Assistant Director"].FieldType == typeof(bool) && (SubjectData["Assistant Director"].Value.ToString().ToLower() == "true" || SubjectData["Assistant Director"].Value.ToString() == "1"))
                        return true;

                    if (SubjectData["Assistant Teacher"] != null && SubjectData["Assistant Teacher"].FieldType == typeof(bool) && (SubjectData["Assistant Teacher"].Value.ToString().ToLower() == "true" || SubjectData["Assistant Teacher"].Value.ToString() == "1"))
                        return true;

                    if (SubjectData["Primary Teacher"] != null && SubjectData["Primary Teacher"].FieldType == typeof(bool) && (SubjectData["Primary Teacher"].Value.ToString().ToLower() == "true" || SubjectData["Primary Teacher"].Value.ToString() == "1"))
                        return true;
                }
                catch
                {
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the field's value cast to string; when the value is null, is not a string, or
        /// the field is missing, the field name itself is returned instead of a value.
        /// </summary>
        public string this[string fieldName]
        {
            get
            {
                try
                {
                    if ((string)SubjectData[fieldName].Value != null)
                        return (string)SubjectData[fieldName].Value;
                }
                catch
                {
                    return fieldName;
                }
                return fieldName;
            }
        }

        /// <summary>
        /// Takes the first image with IsPrimary set, in the EntitySet's own order; if none is set
        /// the result is null, and any exception while loading the set also gives null.
        /// </summary>
        public SubjectImage PrimaryImage
        {
            get
            {
                try
                {
                    return SubjectImages.FirstOrDefault(si =>
                                                                        {
                                                                            return si.IsPrimary;
                                                                        });
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Built once from the image options of every image in ImageList order; it does not follow
        /// later option changes until UpdateOrderImageOptionList clears it.
        /// </summary>
        public FlowObservableCollection<OrderImageOption> OrderImageOptionList
        {
            get
            {
                if (_orderImageOptionList == null)
                {
                    _orderImageOptionList = new FlowObservableCollection<OrderImageOption>();

                    foreach (SubjectImage si in this.ImageList)
                    {
                        foreach (OrderImageOption oio in si.OrderImageOptionList)
                        {
                            _orderImageOptionList.Add(oio);
                        }
                    }
                }
                return _orderImageOptionList;
            }
        }

        /// <summary>
        /// Built once from the current SubjectOrder's subject-order options in SubjectOrderID
        /// order; reading it creates the SubjectOrder if none exists yet, because the SubjectOrder
        /// getter does that.
        /// </summary>
        public FlowObservableCollection<OrderSubjectOrderOption> SubjectOrderOptionList
        {
            get
            {
                if (_subjectOrderOptionList == null)
                {
                    _subjectOrderOptionList = new FlowObservableCollection<OrderSubjectOrderOption>();
                    foreach (OrderSubjectOrderOption oio in this.SubjectOrder.OrderSubjectOrderOptions.OrderBy(si => { return si.SubjectOrderID; }))
                    {
                        // The Any check comes before First because First throws when no catalog
                        // option carries the same guid.
                        if (oio.FlowCatalogOption == null && this.FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogSubjectOrderOptionList.Any(fco => { return fco.FlowCatalogOptionGuid == oio.FlowCatalogOptionGuid; }))
                        {
                            //Basically this iterates over flowcatalog subjectorderoptions and finds the
                            //one associated with this OrderSubjectOrderOption object.
                            //This can happen when you make an order without selecting catalog options for a subject
                            oio.FlowCatalogOption = this.FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogSubjectOrderOptionList.First(
                                            fco => { return fco.FlowCatalogOptionGuid == oio.FlowCatalogOptionGuid; }
                                        );
                        }
                        // Options still unresolved after the lookup are left out of the list but
                        // stay on the order.
                        if (oio.FlowCatalogOption != null)//handle case where flow catalog option doesn't exist
                            _subjectOrderOptionList.Add(oio);
                    }
                }
                return _subjectOrderOptionList;

            }
        }

        /// <summary>
        /// The getter reads through GetDataFieldValue, so it comes from the data row when one
        /// exists; the setter writes only into SubjectData, and the "Ticket Code" field must exist
        /// or the setter throws.
        /// </summary>
        public string TicketCode
        {
            get
            {
                if (GetDataFieldValue("Ticket Code") != null)
                    return GetDataFieldValue("Ticket Code");
                return null;
            }
            set
            {
                SubjectData["Ticket Code"].Value = value;
            }
        }

        /// <summary>
        /// True from InitializeNew until a save creates the data row; while it is true, field
        /// changes are not copied into a data row.
        /// </summary>
        public bool IsNew { get; private set; }

        /// <summary>
        /// Set from field changes and by image operations; Save on an existing subject writes only
        /// while this is true, and resets it afterwards.
        /// </summary>
        public bool IsDirty { get; set; }

        public FlowProjectDataContext FlowProjectDataContext
        {
            get
            {
                return _flowProjectDataContext;
            }
            set
            {
                _flowProjectDataContext = value;
            }
        }

        /// <summary>
        /// Looked up by primary key through Rows.Find on first use and then kept; for a new subject
        /// no row exists yet, so this stays null until SaveSubjectData adds one.
        /// </summary>
        public DataRow SubjectDataRow
        {
            get
            {
                if (_subjectDataRow == null)
                    _subjectDataRow = _flowProjectDataContext.SubjectDataTable.Rows.Find(this.SubjectID);
                return _subjectDataRow;
            }
        }

        /// <summary>
        /// Built on first read by SetSubjectData; Initialize sets the cache to null so the next
        /// read rebuilds it from the current row.
        /// </summary>
        public SubjectDataCollection SubjectData
        {
            get
            {
                if (_subjectData == null)
                {
                    SetSubjectData();
                }
                return _subjectData;
            }
        }

        /// <summary>
        /// Each read recomputes the summary through UpdatePackageSummary, so reading it can also
        /// change the Package Summary field, FlagForMerge and ReSydevex.
        /// </summary>
        public string PackageSummary
        {
            get { return UpdatePackageSummary(); }
        }

        /// <summary>
        /// These two attributes let the outer catch also handle corrupted-state exceptions under
        /// .NET Framework, which would otherwise end the process; such a failure makes the method
        /// return an empty string.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public string UpdatePackageSummary()
        {
            try
            {
                // Before the summary is built, the Assigned Images field is rewritten as a
                // comma-separated list of this subject's image file names, passed through
                // Left(256); for images a.jpg and b.jpg it becomes "a.jpg, b.jpg".
                if (HasAssignedImages && SubjectData["Assigned Images"] != null)
                {
                    string imgAssigned = "";
                    foreach (SubjectImage img in this.SubjectImages)
                    {
                        imgAssigned += img.ImageFileName + ", ";
                    }
                    if (imgAssigned.EndsWith(", "))
                        imgAssigned = imgAssigned.Left(imgAssigned.Length - 2);
                    SubjectData["Assigned Images"].Value = imgAssigned.Left(256);
                }


                string summary = "";
                try
                {
                    // When the DoPUDPackageSummary preference is true, the summary is a coded list
                    // of package maps with extras and quantities; otherwise it is a readable list
                    // of package descriptions.
                    if (this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.DoPUDPackageSummary == true)
                    {
                        string sumList = "";
                        // Coded form: one entry per package, written as Map, then comma-joined
                        // extras, then a dash and the quantity, with entries joined by semicolons.
                        // For example, map P1 with extra X and quantity 2, followed by map P2 with
                        // quantity 1, gives "P1,X-2;P2-1" once the trailing semicolon is removed.
                        foreach (SubjectOrder so in this.SubjectOrders)
                        {
                            if (so.IsMarkedForDeletion == true)
                                continue;

                            foreach (OrderPackage op in so.OrderPackageList)
                            {
                                string Extra = "";
                                // Only options on the package's first product are looked at, and
                                // only those whose NordaTiaOptionPk matches a NordaTiaOptions
                                // entry add their ResourceURL.
                                if (op.OrderProducts.Count > 0 && op.OrderProducts[0].OrderProductOptions.Count > 0)
                                {
                                    foreach (OrderProductOption opo in op.OrderProducts[0].OrderProductOptions)
                                    {
                                        // Only product options on the first product of each
                                        // package are counted, and only those known to the master
                                        // NordaTia option list.
                                        if (this.FlowProjectDataContext.FlowMasterDataContext.NordaTiaOptions.Any(iqo => iqo.PrimaryKey == opo.NordaTiaOptionPk))
                                        {
                                            NordaTiaOption nordaTiaOption = this.FlowProjectDataContext.FlowMasterDataContext.NordaTiaOptions.First(iqo => iqo.PrimaryKey == opo.NordaTiaOptionPk);
                                            Extra = Extra + "," + nordaTiaOption.ResourceURL;
                                        }
                                    }
                                }


                                // Image options on the package's first image are appended as
                                // extras without any catalog check.
                                SubjectImage subImg = op.FirstImage;

                                if (subImg != null && subImg.OrderImageOptions.Count > 0)
                                {
                                    foreach (OrderImageOption oio in subImg.OrderImageOptions)
                                    {
                                        Extra = Extra + "," + oio.ResourceURL;
                                    }
                                }

                                // A default background named in NordaTiaCatalogOptions by its
                                // label adds that option's ResourceURL; any other background adds
                                // its file name without extension, so "blue.png" adds "blue".
                                string greenScreenBackground = "";
                                if (op.DefaultBackgound != null)
                                {
                                    greenScreenBackground = op.DefaultBackgound.FileName;
                                }
                                if (!string.IsNullOrEmpty(greenScreenBackground))
                                {
                                    if (this.FlowProjectDataContext.FlowMasterDataContext.NordaTiaCatalogOptions.Any(o => o.Label == greenScreenBackground))
                                        Extra = Extra + "," + this.FlowProjectDataContext.FlowMasterDataContext.NordaTiaCatalogOptions.First(o => o.Label == greenScreenBackground).ResourceURL;
                                    else
                                    {
                                        string uniqueBG = System.IO.Path.GetFileNameWithoutExtension(greenScreenBackground);
                                        Extra = Extra + "," + uniqueBG;
                                    }
                                }

                                // A package with no ProductPackage, or one that throws while its
                                // Map or Qty is read, is written as "MissingPackage" plus extras
                                // with quantity 1, so one broken package does not drop the rest.
                                try
                                {
                                    if (op.ProductPackage == null)
                                    {
                                        sumList += "MissingPackage" + Extra + "-1;";
                                    }
                                    else
                                    {
                                        sumList += op.ProductPackage.Map + Extra + "-" + op.Qty + ";";
                                    }
                                }
                                catch (Exception)
                                {
                                    sumList += "MissingPackage" + Extra + "-1;";
                                }
                            }
                        }
                        // Removes the last semicolon; an empty list becomes "No Packages".
                        if (sumList.Length > 0)
                            sumList = sumList.Remove(sumList.Length - 1);

                        if (sumList.Length > 0)
                            summary = sumList;
                        else
                            summary = "No Packages";

                        // Only a real change marks the subject for merge, and also for resend when
                        // it has a Sydevex ID.
                        if (!Equals(this.SubjectData["Package Summary"].Value, summary.Left(256)))
                        {
                            this.SubjectData["Package Summary"].Value = summary.Left(256);
                            if (String.IsNullOrEmpty(this.SydevexSubjectID) == false)
                                ReSydevex = true;
                            this.FlagForMerge = true;
                        }
                    }
                    else
                    {
                        // Readable form: each package from non-deleted orders adds its description
                        // and ", ", with the quantity in parentheses when above 1 and a leading
                        // "*" for online orders. For example, online "Basic" quantity 2 followed
                        // by "Deluxe" quantity 1 gives "*Basic (2), Deluxe".
                        if (this.SubjectOrders.Count > 0)
                        {
                            foreach (SubjectOrder so in this.SubjectOrders.Where(subOrd => { return subOrd.IsMarkedForDeletion == false; }))
                            {
                                foreach (OrderPackage op in so.OrderPackages)
                                {
                                    if (op.IsOnlineOrder == true)
                                        summary = summary + "*";
                                    if (op.Qty > 1)
                                        summary = summary + op.ProductPackageDesc + " (" + op.Qty + "), ";
                                    else
                                        summary = summary + op.ProductPackageDesc + ", ";
                                }
                            }
                        }
                        // Removing two characters strips the last ", "; this is only safe because
                        // every entry ends with that pair.
                        if (summary.Length > 0)
                            summary = summary.Remove(summary.Length - 2, 2);
                        else
                            summary = "No Packages";

                        // When the stored summary differs, the subject is flagged for merge (and
                        // for resend if it has a Sydevex ID), except when the new text is "No
                        // Packages" and the stored text is empty. When the stored value is null,
                        // it is overwritten without flagging.
                        if (this.SubjectData["Package Summary"].Value != null && this.SubjectData["Package Summary"].Value.ToString() != summary.Left(256))
                        {
                            if (summary != "No Packages" || string.IsNullOrEmpty(this.SubjectData["Package Summary"].Value.ToString()) == false)
                            {
                                if (String.IsNullOrEmpty(this.SydevexSubjectID) == false)
                                    ReSydevex = true;
                                this.FlagForMerge = true;
                            }

                            this.SubjectData["Package Summary"].Value = summary.Left(256);
                        }
                        else
                            this.SubjectData["Package Summary"].Value = summary.Left(256);
                    }
                }
                catch (Exception)
                {
                }

                return summary;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Built once, sorted by SortOrder and then by DateAssigned, and each image's ListIndex is
        /// set from 1 upward in that order; RefreshImageList and the image methods reset the cache
        /// to null so it is rebuilt.
        /// </summary>
        public FlowObservableCollection<SubjectImage> ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    _imageList = new FlowObservableCollection<SubjectImage>();
                    int counter = 0;
                    foreach (SubjectImage si in (from si in SubjectImages orderby si.SortOrder select si).ThenBy(im => { return im.DateAssigned; }))
                    {
                        si.ListIndex = ++counter;
                        _imageList.Add(si);
                    }
                }
                return _imageList;
            }
        }

        /// <summary>
        /// Holds only non-group images in SubjectImageID order and is cached; unlike ImageList, the
        /// renumbering below runs on every read and covers all images, group images included.
        /// </summary>
        public FlowObservableCollection<SubjectImage> ImageListNoGroups
        {
            get
            {
                if (_imageListNoGroups == null)
                {
                    _imageListNoGroups = new FlowObservableCollection<SubjectImage>();
                    foreach (SubjectImage si in SubjectImages.Where(si => { return si.IsGroupImage == false; }).OrderBy(si => { return si.SubjectImageID; }))
                    {
                        _imageListNoGroups.Add(si);
                    }
                }
                int counter = 0;
                foreach (var si in SubjectImages.OrderBy(si => { return si.SubjectImageID; }))
                {
                    si.ListIndex = ++counter;
                }
                return _imageListNoGroups;
            }
        }

        /// <summary>
        /// Greenscreen images that are neither suppressed nor PNG, in SubjectImageID order; reading
        /// it also renumbers ListIndex through FilteredImageList.
        /// </summary>
        public List<SubjectImage> FilteredGSImageList
        {
            get
            {
                return FilteredImageList.Where(im => im.IsSuppressed == false && im.IsPng == false && im.IsGreenscreen == true).OrderBy(si => si.SubjectImageID).ToList();
            }
        }

        /// <summary>
        /// Rebuilt on every read, with no caching: unsuppressed images from ImageList in
        /// SubjectImageID order. It renumbers their ListIndex from 1, so for IDs 5, 7 and 9 with 7
        /// suppressed, image 5 gets 1 and image 9 gets 2. These are the same objects ImageList
        /// holds, so ImageList's numbers change as well.
        /// </summary>
        public List<SubjectImage> FilteredImageList
        {
            get
            {
                _filteredImageList = ImageList.Where(im => im.IsSuppressed == false).OrderBy(si => si.SubjectImageID).ToList();

                int counter = 0;
                foreach (var item in _filteredImageList.OrderBy(si => { return si.SubjectImageID; }))
                {
                    item.ListIndex = ++counter;
                }
                return _filteredImageList;
            }
        }

        /// <summary>
        /// Reading this builds ImageList if it is not yet cached.
        /// </summary>
        public bool HasAssignedImages
        {
            get
            {
                return ImageList.HasItems;
            }
        }

        /// <summary>
        /// Reads the cached row field directly instead of the lazy SubjectDataRow property, so it
        /// gives null until the row has been loaded, or when the row is detached; otherwise it
        /// gives "Last, First".
        /// </summary>
        public string FormalFullName
        {
            get
            {
                if (this._subjectDataRow == null || this._subjectDataRow.RowState == DataRowState.Detached)
                    return null;
                if (this._subjectDataRow != null)
                    return this._subjectDataRow["Last Name"].ToString() + ", " + this._subjectDataRow["First Name"].ToString();
                return null;
            }
        }

        /// <summary>
        /// On first read for a saved subject (SubjectID above 0), this takes the first order not
        /// marked for deletion. If there is none and the project has a catalog, it creates a new
        /// order and submits it at once, so even a read can write to the database. If there is no
        /// catalog as well, it stays null.
        /// </summary>
        public SubjectOrder SubjectOrder
        {
            get
            {
                if (this._subjectOrder == null && this.SubjectID > 0)
                {
                    this._subjectOrder = this.SubjectOrders.FirstOrDefault(o => { return o.IsMarkedForDeletion == false; });
                    //If there is no subject order set it to the default for flow project
                    if (this._subjectOrder == null && this.FlowProjectDataContext.FlowProject.FlowCatalog != null)
                    {
                        this._subjectOrder = new SubjectOrder(this.FlowProjectDataContext.FlowProject.FlowCatalog, this.SubjectID);
                        this.FlowProjectDataContext.SubjectOrders.InsertOnSubmit(this.SubjectOrder);
                        this.FlowProjectDataContext.SubmitChanges();
                    }
                    else if (this.FlowProjectDataContext.FlowProject.FlowCatalog != null)
                        this._subjectOrder.FlowCatalog = this.FlowProjectDataContext.FlowProject.FlowCatalog;
                }
                return _subjectOrder;
            }
            private set
            {
                _subjectOrder = value;
            }
        }

        /// <summary>
        /// Only when the project has a scan key field: that field's string value, left-padded with
        /// zeros to BarcodeScanValueLength, so "123" with length 6 becomes "000123". It is cached
        /// after the first read and not recomputed when the field changes.
        /// </summary>
        public string BarcodeFieldValue
        {
            get
            {
                if (_flowProjectDataContext.HasScanKeyField.Value && _barcodeFieldValue == null)
                {
                    _barcodeFieldValue = ((string)SubjectData[_flowProjectDataContext.ScanKeyField.ProjectSubjectFieldDisplayName].Value).PadLeft(_flowProjectDataContext.FlowProject.BarcodeScanValueLength.Value, '0');
                }
                return _barcodeFieldValue;
            }
        }

        /// <summary>
        /// Looked up once from the context's SubjectTickets by SubjectID and then cached; it stays
        /// null when no ticket row exists or no context is set.
        /// </summary>
        private SubjectTicket SubjectTicket
        {
            get
            {
                if (this._subjectTicket == null && _flowProjectDataContext != null)
                {
                    if (_flowProjectDataContext.SubjectTickets.Where(st => st.SubjectID == this.SubjectID).Count() > 0)
                        this._subjectTicket = _flowProjectDataContext.SubjectTickets.Where(st => st.SubjectID == this.SubjectID).First();
                }
                return _subjectTicket;
            }
        }

        #region Subject Data

        /// <summary>
        /// Handles each field change from SubjectData. Name changes raise FormalFullName. For saved
        /// subjects the value is copied into the data row, except that an empty value for a
        /// required field is not written. Then the collection's change notice is raised.
        /// </summary>
        private void SubjectData_SubjectDatumChanged(object sender, EventArgs<SubjectDatum> e)
        {
            if (e.Data.Field == "Last Name" || e.Data.Field == "First Name")
                this.SendPropertyChanged("FormalFullName");

            if (IsNew == false)
            {
                // Copying only when a row is already cached means a subject whose row was never
                // loaded keeps changes in SubjectData alone until a save or commit.
                if (e.Data.IsRequiredField == false || String.IsNullOrEmpty(e.Data.Value.ToString()) == false)
                {
                    if (_subjectDataRow != null)
                    {
                        _subjectDataRow[e.Data.Field] = e.Data.Value;
                    }
                }

                // Package Summary is rewritten on many reads of PackageSummary, so it is kept from
                // setting IsDirty; any other field copies its own dirty flag here, which can also
                // clear IsDirty.
                if (e.Data.Field != "Package Summary")
                    this.IsDirty = e.Data.IsDirty;
            }
            SendPropertyChanged("SubjectData");
        }
        #endregion Subject Data

        public void ForcePropertyChange(string propertyName)
        {
            SendPropertyChanged(propertyName);
        }

        /// <summary>
        /// Drops the cached ImageList so the next read rebuilds and renumbers it; bound views are
        /// told through the change notice.
        /// </summary>
        public void RefreshImageList()
        {
            _imageList = null;
            SendPropertyChanged("ImageList");
        }

        public void RefreshSubjectImages()
        {
            foreach (SubjectImage subjectImage in ImageList)
            {
                subjectImage.RefreshImage();
            }
        }

        /// <summary>
        /// Handler attached to each image's PrimaryImageAssign event; it clears IsPrimary on every
        /// image in ImageList that has it set.
        /// </summary>
        internal void SubjectImage_PrimaryImageAssign(object sender, EventArgs<SubjectImage> e)
        {
            foreach (var si in ImageList.Where(i => { return i.IsPrimary == true; }))
            {
                si.IsPrimary = false;
            }
        }

        /// <summary>
        /// Clears IsAssigned on the matching image type, across all images, whenever an exclusive
        /// type is assigned elsewhere.
        /// </summary>
        internal void SubjectImageType_ExclusiveImageTypeAssign(object sender, EventArgs<SubjectImageType> e)
        {
            foreach (var sit in ImageList.SelectMany(i => i.SubjectImageTypeList.Where(t => { return t.ProjectImageTypeID == e.Data.ProjectImageTypeID; })))
            {
                sit.IsAssigned = false;
            }
        }

        internal void SubjectImageType_MaxUsesImageTypeAssign(object sender, EventArgs<SubjectImageType> e)
        {
        }

        /// <summary>
        /// Binds a loaded subject to its context and clears its cached data, so SubjectData is
        /// rebuilt from the row it found. When the context's NeedPackageSummaryAndTicketCodeUpdated
        /// flag is set, it fills an empty ticket code, recomputes the summary and commits the data
        /// in that order.
        /// </summary>
        internal void Initialize(FlowProjectDataContext flowProjectDataContext)
        {
            _flowProjectDataContext = flowProjectDataContext;
            _subjectDataRow = _flowProjectDataContext.SubjectDataTable.Rows.Find(SubjectID);
            _subjectData = null;
            if (this.FlowProjectDataContext.NeedPackageSummaryAndTicketCodeUpdated == true)
            {
                setTicketCode();
                this.UpdatePackageSummary();
                this.SaveSubjectData(true);
            }
        }

        /// <summary>
        /// Leaves a non-empty ticket code as it is; otherwise it uses the existing ticket row's
        /// TicketID, or generates an 8-character string when there is no ticket row.
        /// </summary>
        private void setTicketCode()
        {
            if (TicketCode == null || TicketCode.Length == 0)
            {
                if (SubjectTicket == null)
                {
                    TicketCode = TicketGenerator.GenerateTicketString(8);
                }
                else
                {
                    TicketCode = this.SubjectTicket.TicketID;
                }
            }
        }

        internal Subject InitializeNew(FlowProjectDataContext flowProjectDataContext)
        {
            return InitializeNew(flowProjectDataContext, null);
        }

        /// <summary>
        /// IsNew must be set before SetSubjectData so that fields start empty and no data row is
        /// looked up; DateCreated and a fresh SubjectGuid are set here and again on save.
        /// </summary>
        internal Subject InitializeNew(FlowProjectDataContext flowProjectDataContext, DataRow dataRow)
        {
            _flowProjectDataContext = flowProjectDataContext;
            DateCreated = DateTime.Now;
            SubjectGuid = Guid.NewGuid();
            IsNew = true;
            SetSubjectData();

            return this;
        }

        /// <summary>
        /// Rebuilds the field collection from the project's subject fields; with no context it
        /// stays empty. For a saved subject, each field is read from the data row by display name,
        /// and a missing row makes this throw.
        /// </summary>
        private void SetSubjectData()
        {
            _subjectData = new SubjectDataCollection();
            if (_flowProjectDataContext == null)
                return;

            if (IsNew == false && _subjectDataRow == null)
            {
                _subjectDataRow = _flowProjectDataContext.SubjectDataTable.Rows.Find(SubjectID);
            }

            foreach (ProjectSubjectField psf in _flowProjectDataContext.ProjectSubjectFields)
            {
                // With the LockSubjectGroupFields preference on, group fields such as Class,
                // Teacher, Homeroom, Team and Coach are made read-only, and this changes the
                // shared ProjectSubjectField object for every subject.
                if (this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.LockSubjectGroupFields == true && (psf.SubjectFieldDesc == "Class" || psf.SubjectFieldDesc == "Teacher" || psf.SubjectFieldDesc == "Homeroom" || psf.SubjectFieldDesc == "Home Room" || psf.SubjectFieldDesc == "Team" || psf.SubjectFieldDesc == "Coach"))
                {
                    psf.IsReadOnly = true;
                }
                // For a new subject, money fields start at 0 and all other fields start at null.
                if (psf.SubjectFieldDataType == FlowDataTypes.Money)
                {
                    _subjectData.Add(psf, (IsNew) ? 0 : SubjectDataRow[psf.ProjectSubjectFieldDisplayName], this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.AutoCapFirstLast);
                }
                else
                {
                    _subjectData.Add(psf, (IsNew) ? null : SubjectDataRow[psf.ProjectSubjectFieldDisplayName], this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.AutoCapFirstLast);
                }
            }
            // The handler is attached only to this new collection, so replacing _subjectData
            // elsewhere without going through this method would lose row syncing.
            _subjectData.SubjectDatumChanged += new EventHandler<EventArgs<SubjectDatum>>(SubjectData_SubjectDatumChanged);
            IsDirty = false;
        }

        /// <summary>
        /// With no data row, the value comes from SubjectData, where null gives "". With a row, the
        /// row value is converted to text; a missing column or a missing row (when the field is not
        /// in SubjectData) gives "" through the catch.
        /// </summary>
        public string GetDataFieldValue(string fieldName)
        {
            if (SubjectDataRow == null)
            {
                if (SubjectData[fieldName] != null)
                {
                    if (SubjectData[fieldName].Value == null)
                        return "";
                    else
                        return SubjectData[fieldName].Value.ToString();
                }
            }
            try
            {
                return SubjectDataRow[fieldName].ToString();
            }
            catch
            {
                return "";
            }
        }

        public void Save()
        {
            Save(null, true);
        }

        public void Save(bool updateModTime)
        {
            Save(null, updateModTime);
        }

        public void Save(DataRow xceedDataRow)
        {
            Save(xceedDataRow, true);
        }

        /// <summary>
        /// New subjects are inserted in two submits: the first gives the identity SubjectID, then
        /// the data row is created with that ID, a ticket code is set, and a second submit follows.
        /// Existing subjects are written only when IsDirty is set.
        /// </summary>
        public void Save(DataRow xceedDataRow, bool updateModTime)
        {
            if (String.IsNullOrEmpty(SubjectData["First Name"].ToString()) || String.IsNullOrEmpty(SubjectData["Last Name"].ToString()))
                return;

            if (IsNew)
            {
                DateCreated = DateTime.Now;
                // The supplied row's values are captured before the submit and written back after
                // it, so whatever the submit does to that row, it keeps its original field values.
                object[] rowitems = (xceedDataRow == null) ? null : xceedDataRow.ItemArray;
                try
                {
                    _flowProjectDataContext.SubjectList.Add(this);
                }
                catch
                {
                }
                // This submit fills SubjectID through AutoSync; SaveSubjectData writes that ID
                // into the data row, so the order here cannot be swapped.
                _flowProjectDataContext.SubmitChanges();
                if (rowitems != null)
                    xceedDataRow.ItemArray = rowitems;
                // If either name field is empty, SaveSubjectData returns early and no data row is
                // created, although IsNew is still cleared on the next line.
                SaveSubjectData(xceedDataRow);
                IsNew = false;

                setTicketCode();

                _flowProjectDataContext.SubmitChanges();
                // Re-finds the row by the new ID so that later reads use the row now held in the
                // table.
                _subjectDataRow = _flowProjectDataContext.SubjectDataTable.Rows.Find(SubjectID);
                this.FlowProjectDataContext.FlowProject.UpdateProjectSubjectFieldListForSearch();
            }
            else if (IsDirty == true)
            {
                // Passing false keeps DateModified as it is, and also skips setting ReSydevex
                // below.
                if (updateModTime)
                    DateModified = DateTime.Now;

                _flowProjectDataContext.SubmitChanges();
                _flowProjectDataContext.Update(this);
            }

            // Any save that updates the modified time marks a subject with a Sydevex ID for
            // resending.
            if (updateModTime && String.IsNullOrEmpty(this.SydevexSubjectID) == false)
                this.ReSydevex = true;

            IsDirty = false;
        }

        /// <summary>
        /// Inserts a new subject with one submit, filling a missing name and ticket code first; an
        /// existing subject is not written.
        /// </summary>
        public void SaveNewFast()
        {
            if (String.IsNullOrEmpty(SubjectData["LastName"].ToString()))
                SubjectData["LastName"].Value = "No Data";
            if (String.IsNullOrEmpty(Convert.ToString(SubjectData["FirstName"].Value)))
                SubjectData["First Name"].Value = "NoData";
            if (String.IsNullOrEmpty(TicketCode))
                setTicketCode();

            if (IsNew)
            {
                DateCreated = DateTime.Now;
                try
                {
                    _flowProjectDataContext.SubjectList.Add(this);
                }
                catch
                {
                }
                _flowProjectDataContext.SubmitChanges();
                SaveSubjectData(null);
                IsNew = false;
            }
        }


        public void SaveSubjectData()
        {
            SaveSubjectData(null, true);
        }

        public void SaveSubjectData(bool withCommit)
        {
            SaveSubjectData(null, withCommit);
        }

        public void SaveSubjectData(DataRow xceedDataRow)
        {
            SaveSubjectData(xceedDataRow, true);
        }

        /// <summary>
        /// A new subject gets its data row here: a fresh row filled from SubjectData, or the
        /// supplied row adopted and copied into SubjectData. With withCommit set, the row is pushed
        /// through the context's Update and the collection's changes are committed. If a name is
        /// missing, nothing happens and IsNew is left as it was.
        /// </summary>
        public void SaveSubjectData(DataRow xceedDataRow, bool withCommit)
        {
            if (SubjectData["First Name"].Value == null || SubjectData["Last Name"].Value == null || String.IsNullOrEmpty(SubjectData["First Name"].Value.ToString()) || String.IsNullOrEmpty(SubjectData["Last Name"].Value.ToString()))
                return;

            if (String.IsNullOrEmpty(SydevexSubjectID) == false)
                ReSydevex = true;

            // Any call that gets past the name check sets ReSydevex when a Sydevex ID exists, even
            // when nothing changed.
            if (IsNew)
            {
                if (xceedDataRow == null)
                {
                    // SubjectID is written before the fields are copied and the row is added, so
                    // the row's key matches the entity; Rows.Add fails on column constraints, and
                    // that failure is rethrown with a message about missing required fields.
                    _subjectDataRow = _flowProjectDataContext.SubjectDataTable.NewRow();
                    _subjectDataRow["SubjectID"] = SubjectID;
                    SynchSubjectDataRowFromData();

                    try
                    {
                        _flowProjectDataContext.SubjectDataTable.Rows.Add(_subjectDataRow);
                    }
                    catch (Exception appEx)
                    {
                        throw new Exception("Error, some of the data is missing a required field.\nThe data did not import correctly\n\n" + appEx.Message, appEx);
                    }
                }
                else
                {
                    _ = _flowProjectDataContext.SubjectDataTable;
                    // The supplied row is taken over as the subject's own row and its values flow
                    // into SubjectData rather than the other way round.
                    _subjectDataRow = xceedDataRow;
                    _subjectDataRow["SubjectID"] = SubjectID;
                    SynchSubjectDataFromDataRow();
                }
            }
            if (withCommit)
            {
                _flowProjectDataContext.Update(this);
                SubjectData.CommitChanges();
            }

            IsNew = false;
        }

        /// <summary>
        /// Deletes order packages from every order of this subject, filtered by kind: manualOrders
        /// covers packages that are not online and onlineOrders covers online ones. Each package's
        /// product options, nodes, products, histories and the package itself are queued for
        /// deletion, and a single submit runs at the end.
        /// </summary>
        public void DeleteOrders(bool manualOrders = true, bool onlineOrders = true)
        {
            foreach (SubjectOrder so in this.SubjectOrders)
            {
                so.RefreshOrderDetails();
                foreach (OrderPackage op in so.OrderPackageList)
                {
                    if (onlineOrders == false && op.IsOnlineOrder == true)
                        continue;
                    if (manualOrders == false && op.IsOnlineOrder == false)
                        continue;

                    foreach (OrderProduct orderProduct in op.OrderProductList)
                    {
                        foreach (OrderProductOption orderProductOption in orderProduct.OrderProductOptionList)
                        {
                            _flowProjectDataContext.OrderProductOptions.DeleteOnSubmit(orderProductOption);
                        }
                        foreach (OrderProductNode opNode in orderProduct.OrderProductNodes)
                        {
                            _flowProjectDataContext.OrderProductNodes.DeleteOnSubmit(opNode);
                        }
                        _flowProjectDataContext.OrderProducts.DeleteOnSubmit(orderProduct);
                    }
                    // Products are queued both one by one above and as a whole set here, and the
                    // package is then removed from its order before its histories and the package
                    // row are queued.
                    _flowProjectDataContext.OrderProducts.DeleteAllOnSubmit(op.OrderProducts);
                    so.RemoveOrderPackage(op, this.FlowProjectDataContext);
                    _flowProjectDataContext.OrderHistories.DeleteAllOnSubmit(op.OrderHistories);
                    _flowProjectDataContext.OrderPackages.DeleteOnSubmit(op);
                }
            }
            _flowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Queues the ticket for deletion, detaches and moves every image, and removes the data row
        /// from the table; nothing here submits the entity's own deletion.
        /// </summary>
        public void PrepareDelete()
        {
            IsDirty = false;
            if (this.SubjectTicket != null)
                _flowProjectDataContext.SubjectTickets.DeleteOnSubmit(this.SubjectTicket);

            DeleteSubjectImages();

            if (SubjectDataRow != null)
                _flowProjectDataContext.SubjectDataTable.Rows.Remove(SubjectDataRow);
        }

        /// <summary>
        /// Undoes uncommitted field edits through the collection; the data row is not touched here.
        /// </summary>
        public void Revert()
        {
            SubjectData.Revert();
        }

        #region Xceed Datatable

        /// <summary>
        /// Copies every project field from the data row into SubjectData by display name; the row
        /// must already be in _subjectDataRow and contain every display name as a column.
        /// </summary>
        internal void SynchSubjectDataFromDataRow()
        {
            foreach (var psf in _flowProjectDataContext.ProjectSubjectFields)
            {
                if (_subjectData[psf.ProjectSubjectFieldDisplayName].Value != _subjectDataRow[psf.ProjectSubjectFieldDisplayName])
                {
                    _subjectData[psf.ProjectSubjectFieldDisplayName].Value = _subjectDataRow[psf.ProjectSubjectFieldDisplayName];
                }
            }
        }

        /// <summary>
        /// The reverse copy, from SubjectData into the row; null values become DBNull.Value because
        /// a DataRow column cannot hold null. Any failure is rethrown with the field count and
        /// column count to show a mismatch.
        /// </summary>
        internal void SynchSubjectDataRowFromData()
        {
            foreach (var psf in _flowProjectDataContext.ProjectSubjectFields)
            {
                try
                {
                    if (_subjectDataRow[psf.ProjectSubjectFieldDisplayName] != _subjectData[psf.ProjectSubjectFieldDisplayName].Value)
                    {
                        _subjectDataRow[psf.ProjectSubjectFieldDisplayName] = _subjectData[psf.ProjectSubjectFieldDisplayName].Value == null ? DBNull.Value : _subjectData[psf.ProjectSubjectFieldDisplayName].Value;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("error adding a record to the Subject Table, _subjectData items = " + _subjectData.Count().ToString() + " and _subjectDataRow columns = " + _subjectDataRow.Table.Columns.Count.ToString(), e);
                }
            }
        }
        #endregion Xceed Datatable

        #region subject images
        public string AssignImage(string imageFileName, string LoginID)
        {
            return this.AssignImage(imageFileName, false, LoginID);
        }

        /// <summary>
        /// Creates an image record for this subject, names it (orphaned images keep the given
        /// name), submits it, sets primary and greenscreen settings, saves the subject, and returns
        /// the image path.
        /// </summary>
        public string AssignImage(string imageFileName, bool isOrphanedImage, string loginID)
        {
            SubjectImage subjectImage = new SubjectImage(this);
            // SourceComputer falls back to the machine name when no login ID is given.
            subjectImage.SourceComputer = String.IsNullOrEmpty(loginID) ? Environment.MachineName : loginID;
            subjectImage.SubjectID = this.SubjectID;

            subjectImage.ImageFlagged = false;

            subjectImage.FlowProjectGuid = _flowProjectDataContext.FlowProject.FlowProjectGuid;
            this.FlagForMerge = true;
            if (isOrphanedImage == true)
                subjectImage.ImageFileName = imageFileName;
            else
            {
                // With ResetImageNumberingPerSubject on, the project sequence is reset from this
                // subject's own images: the five characters just before the last four of each
                // non-group name are compared as text, and the largest numeric one becomes the
                // sequence. For example, "Smith_00012.jpg" yields "00012", which sets it to 12.
                if (this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.ResetImageNumberingPerSubject == true)
                {
                    this.FlowProjectDataContext.ProjectRecord.ImageSequenceID = 0;
                    // Substring throws for names shorter than nine characters, so names here need
                    // at least five digits before a four-character extension.
                    var allNames = (from i in this.SubjectImages where i.IsGroupImage == false select i.ImageFileName.Substring(i.ImageFileName.Length - 9, 5)).ToList();
                    if (allNames.Count > 0)
                    {
                        allNames.Sort();
                        int hSeq = 0;
                        if (int.TryParse((allNames).Last(), out hSeq) == true)
                            this.FlowProjectDataContext.ProjectRecord.ImageSequenceID = hSeq;
                    }
                }

                subjectImage.ImageOriginalFileName = Path.GetFileName(imageFileName);
                subjectImage.ImageFileName = _flowProjectDataContext.FlowProject.GetFormattedImageFileName(this, Path.GetFileName(imageFileName));

                // Asks for a new formatted name for as long as a file with that name exists in the
                // image folder; each call must give a different name, or the loop never ends.
                while (File.Exists(Path.Combine(this.FlowProjectDataContext.FlowProject.ImageDirPath, subjectImage.ImageFileName)))
                {
                    subjectImage.ImageFileName = _flowProjectDataContext.FlowProject.GetFormattedImageFileName(this, Path.GetFileName(imageFileName));
                }
            }
            subjectImage.ImageOriginalFileName = Path.GetFileName(imageFileName);
            subjectImage.DateAssigned = DateTime.Now;
            subjectImage.Subject = this;
            this.FlowProjectDataContext.SubmitChanges();

            // Drops the cached list when the new image is not in it, so it is rebuilt with the
            // image in order.
            if (ImageList.Contains(subjectImage) == false)
            {
                _imageList = null;
                SendPropertyChanged("ImageList");
            }
            subjectImage.PrimaryImageAssign += SubjectImage_PrimaryImageAssign;
            // With FirstImageAsPrimary on, the new image becomes primary only when it is now the
            // sole non-group image; with it off, every new image becomes primary. The
            // PrimaryImageAssign handler is attached just before this.
            if (this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary == true)
            {
                if (ImageList.Where(img => { return img.GroupImageGuid.HasValue == false; }).Count() == 1)
                {
                    subjectImage.IsPrimary = true;
                }
            }
            else
            {
                subjectImage.IsPrimary = true;
            }

            // Greenscreen projects give the image the project's default greenscreen XML.
            if (this.FlowProjectDataContext.FlowProject.IsGreenScreen == true)
                subjectImage.GreenScreenSettings = this.FlowProjectDataContext.FlowProject.DefaultGSxml;


            IsDirty = true;
            // IsDirty is set so that Save writes the existing subject, updates DateModified and
            // marks it for resend; gallery counts and the package summary are refreshed
            // afterwards.
            Save();
            _flowProjectDataContext.FlowProject.UpdateGalleryCounts();

            if (ImageList.Count > 0)
                SendPropertyChanged("ImageList");
            UpdatePackageSummary();
            return subjectImage.ImagePath;
        }

        /// <summary>
        /// Links a shared group image to this subject and returns its path. A subject that already
        /// holds an image with the same GroupImageGuid gets that image's path back, and no
        /// duplicate is created.
        /// </summary>
        public string AssignGroupImage(GroupImage img, string loginID)
        {

            if (this.SubjectImages.Any(si => { return si.IsGroupImage == true && si.GroupImageGuid == img.GroupImageGuid; }))
            {
                return this.SubjectImages.First(si => { return si.IsGroupImage == true && si.GroupImageGuid == img.GroupImageGuid; }).ImagePath;
            }

            SubjectImage subjectImage = new SubjectImage(this);
            subjectImage.ImageFlagged = false;
            subjectImage.SourceComputer = String.IsNullOrEmpty(loginID) ? Environment.MachineName : loginID;
            subjectImage.SubjectID = this.SubjectID;

            subjectImage.FlowProjectGuid = _flowProjectDataContext.FlowProject.FlowProjectGuid;

            subjectImage.ImageFileName = img.ImageFileName;
            subjectImage.ImageOriginalFileName = img.ImageOriginalFileName;
            subjectImage.DateAssigned = DateTime.Now;
            subjectImage.Subject = this;
            subjectImage.GroupImageGuid = img.GroupImageGuid;

            // Missing crop values on the group image become 0.
            subjectImage.CropL = img.CropL.HasValue ? (double)img.CropL.Value : 0;
            subjectImage.CropT = img.CropT.HasValue ? (double)img.CropT.Value : 0;
            subjectImage.CropW = img.CropW.HasValue ? (double)img.CropW.Value : 0;
            subjectImage.CropH = img.CropH.HasValue ? (double)img.CropH.Value : 0;
            FlagForMerge = true;
            DateModified = DateTime.Now;
            _flowProjectDataContext.SubjectImages.InsertOnSubmit(subjectImage);
            // A failure while saving is swallowed, so the list refresh and summary still run and
            // the path is still returned.
            try
            {
                IsDirty = true;
                Save();
            }
            catch (Exception)
            {

            }


            RefreshImageList();
            UpdatePackageSummary();
            return subjectImage.ImagePath;
        }

        /// <summary>
        /// Removes the image with this file name from this subject. If it is used in any order
        /// product node, every package of every order of this subject is removed. Its image types
        /// and the image itself are then deleted, a new primary is chosen if needed, and a
        /// deleted-image record is written once per image guid.
        /// </summary>
        public void DetachImage(string imageFileName)
        {
            var deletionImage = _flowProjectDataContext.SubjectImages.FirstOrDefault(i => i.SubjectID == SubjectID && i.ImageFileName == imageFileName);
            if (deletionImage != null)
            {
                Subject deletionSubject = deletionImage.Subject;

                // The node list is copied before any package is removed, so the count reflects the
                // state before removal.
                var opns = deletionImage.OrderProductNodes.ToList();
                if (opns.Count > 0)
                {
                    foreach (SubjectOrder so in this.SubjectOrders)
                    {
                        foreach (OrderPackage op in so.OrderPackageList)
                        {
                            so.RemoveOrderPackage(op, this.FlowProjectDataContext);
                        }
                    }
                }
                // Removal from the cached list is attempted first, and a failure there does not
                // stop the database delete.
                try
                {
                    ImageList.Remove(deletionImage);
                }
                catch
                {
                }
                this.Save();
                //Detach the Types from the image
                if (deletionImage.SubjectImageTypes != null)
                {
                    // Each type is queued for deletion before the collection is cleared, so the
                    // rows are removed and not just unlinked.
                    for (int i = 0; i < deletionImage.SubjectImageTypes.Count(); i++)
                    {
                        _flowProjectDataContext.SubjectImageTypes.DeleteOnSubmit(deletionImage.SubjectImageTypes[i]);
                    }
                    deletionImage.SubjectImageTypes.Clear();
                    deletionImage.SubjectImageTypes = null;
                }
                this.Save();
                if (_flowProjectDataContext.SubjectImages.Contains(deletionImage) == true)
                {
                    _flowProjectDataContext.SubjectImages.DeleteOnSubmit(deletionImage);
                }
                if (_flowProjectDataContext.ImageList.Contains(deletionImage))
                {
                    _flowProjectDataContext.ImageList.Remove(deletionImage);
                }

                deletionImage.DisposeImages();
                IsDirty = true;
                Save();
                if (this.FlowProjectDataContext != null && this.FlowProjectDataContext.FlowProject != null)
                    this.FlowProjectDataContext.FlowProject.RefreshHasMissingImages();

                // When no primary remains, the first non-group image becomes primary if
                // FirstImageAsPrimary is on, or the last one otherwise; for images A, B, C (all
                // non-group) that gives A or C. If there are only group images, none is chosen.
                if (this.ImageList.Where(i => i.IsPrimary == true).Count() == 0)
                {
                    var list = this.ImageList.Reverse().ToList();

                    if (FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary == true)
                        list = this.ImageList.ToList();

                    foreach (var img in list)
                    {
                        if (!img.IsGroupImage)
                        {
                            img.IsPrimary = true;
                            break;
                        }
                        if (this.ImageList.Where(i => i.IsGroupImage == false).Count() == 0)
                        {
                            break;
                        }
                    }
                    _flowProjectDataContext.SubmitChanges();
                }
                // The record keeps the image's guid, Sydevex IDs, ticket code and file name, taken
                // from the subject that owned the image, and it is queued but not submitted here.
                if (_flowProjectDataContext.DeletedSubjectImages.Any(ds => ds.SubjectImageGuid == deletionImage.SubjectImageGuid) == false)
                {
                    DeletedSubjectImage ds = new DeletedSubjectImage();
                    ds.DeleteDate = DateTime.Now;
                    ds.SubjectImageGuid = deletionImage.SubjectImageGuid;
                    ds.SydevexSubjectImageID = deletionImage.SydevexSubjectImageID;
                    ds.SydevexSubjectID = deletionSubject.SydevexSubjectID;
                    ds.SubjectTicketCode = deletionSubject.TicketCode;
                    ds.FileName = deletionImage.ImageFileName;

                    FlowProjectDataContext.DeletedSubjectImages.InsertOnSubmit(ds);

                }
                // The cached list is reset after all steps so the next read reflects the deletion.
                _imageList = null;
                SendPropertyChanged("ImageList");
            }
        }

        /// <summary>
        /// Detaches each named image in turn, then saves once more with IsDirty set; names that
        /// match no image are skipped by DetachImage.
        /// </summary>
        public void DetachImage(IEnumerable<string> imageList)
        {
            foreach (string subjectImage in imageList)
            {
                DetachImage(subjectImage);
            }
            IsDirty = true;
            Save();
        }

        /// <summary>
        /// Removes every image of this subject: image options are removed first, then the image is
        /// detached and its file moved to the hot folder under its original name. A final
        /// delete-all query is queued for any image rows left with this SubjectID.
        /// </summary>
        internal void DeleteSubjectImages()
        {
            // The loop ends only when SubjectImages is empty, so it depends on DetachImage taking
            // each image out of the set; an image DetachImage cannot find by name would make it
            // loop for ever.
            while (SubjectImages.Count > 0)
            {
                SubjectImage subjectImage = SubjectImages[0];

                if (subjectImage.OrderImageOptions.Count > 0)
                {
                    foreach (OrderImageOption oio in subjectImage.OrderImageOptionList)
                    {
                        RemoveCatalogOption(oio);
                    }
                }

                DetachImage(subjectImage.ImageFileName);
                // The file path is read after DetachImage, from the same image object, and the
                // file is moved rather than deleted.
                string destFile = Path.Combine(this.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory, subjectImage.ImageOriginalFileName);
                IOUtil.MoveFile(subjectImage.ImagePath, destFile);

            }
            Save();
            _flowProjectDataContext.OnSubjectImagesRemoved(this.SubjectImages);
            _flowProjectDataContext.SubjectImages.DeleteAllOnSubmit(_flowProjectDataContext.SubjectImages.Where(i => i.SubjectID == SubjectID));
            ImageList.Clear();
        }
        #endregion subject images

        #region Xceed

        /// <summary>
        /// Adds one "record" element for this subject: ticket code attributes, every field as an
        /// attribute, the group photo, an optional order summary, "image" elements, and
        /// organization and project names.
        /// </summary>
        public void SupplyOrderProjectData(XElement recordsElement, List<ZipFileMapping> imageFiles, bool imagesFromLayoutDesigner, List<OrderPackage> applicableOrderPackages, bool renderGreenScreen, bool useOriginalFileNames)
        {
            var imageAndDataRecord = new XElement("record");
            // pk and SubjectID both carry the ticket code rather than the database ID.
            imageAndDataRecord.AddNewXAttribute("pk", this.TicketCode);
            imageAndDataRecord.AddNewXAttribute("SubjectID", this.TicketCode);

            string dpGroupPhoto = "";
            // The group photo is the first group image's description, or its file name when the
            // description is empty.
            if (ImageList.Count(i => i.IsGroupImage == true) > 0)
            {
                GroupImage groupImage = ImageList.First(i => i.IsGroupImage == true).GroupImage;
                if (groupImage.GroupImageDesc != null && groupImage.GroupImageDesc.Length > 0)
                {
                    dpGroupPhoto = groupImage.GroupImageDesc;
                }
                else
                {
                    dpGroupPhoto = groupImage.ImageFileName;
                }
            }

            foreach (SubjectDatum subjectDatum in SubjectData)
            {
                if (subjectDatum.Value == null)
                    subjectDatum.Value = null;

                // Dates with no time part are written as short dates, so a midnight DateTime gives
                // only the date text.
                if (subjectDatum.Value.GetType() == typeof(System.DateTime) && ((DateTime)subjectDatum.Value).TimeOfDay.TotalSeconds == 0d)
                {
                    imageAndDataRecord.AddNewXAttribute(subjectDatum.FieldDesc, ((DateTime)subjectDatum.Value).Date.ToShortDateString());
                }
                else
                    imageAndDataRecord.AddNewXAttribute(subjectDatum.FieldDesc, subjectDatum.Value);
            }
            imageAndDataRecord.AddNewXAttribute("GroupImage", dpGroupPhoto);


            #region use only applicable order packages
            // Only packages found in applicableOrderPackages are summarized. For each, its
            // description is followed by one line per product showing product quantity times
            // package quantity; for "Pkg" quantity 2 with a product "8x10" quantity 3, the line
            // reads "- (6) - 8x10:".
            if (applicableOrderPackages != null)
            {
                int orderCount = 0;
                string orderSummary = "";
                foreach (OrderPackage orderPackage in this.SubjectOrder.OrderPackageList)
                {
                    if (applicableOrderPackages.Contains(orderPackage))
                    {
                        orderCount++;

                        if (applicableOrderPackages.Contains(orderPackage))
                        {
                            orderSummary += orderPackage.ProductPackageDesc + ":";
                            foreach (OrderProduct orderProduct in orderPackage.OrderProducts)
                            {
                                orderSummary = orderSummary + "- (" + orderProduct.Quantity * orderPackage.Qty + ") - " + orderProduct.OrderProductLabel + ":\n";
                            }
                            orderSummary = orderSummary + "\n";
                        }
                    }
                }
                imageAndDataRecord.AddNewXAttribute("OrderSummary", orderSummary);
            }
            #endregion use only applicable order packages
            // Three ways of listing images: one placeholder image with zero crop, all images from
            // ImageList when no file mapping is given, or only the images that match entries in
            // the zip mapping.
            if (imagesFromLayoutDesigner)
            {
                var imageElement = new XElement("image");
                // The placeholder file name is the subject GUID without dashes, passed through
                // Left(26), with ".jpg" added, and it needs SubjectGuid to have a value.
                imageElement.AddNewXAttribute("filename", this.SubjectGuid.Value.ToString().Replace("-", "").Left(26) + ".jpg");
                imageElement.AddNewXAttribute("crop-x", 0);
                imageElement.AddNewXAttribute("crop-y", 0);
                imageElement.AddNewXAttribute("crop-w", 0);
                imageElement.AddNewXAttribute("crop-h", 0);
                imageElement.AddNewXAttribute("orientation", 0);
                imageElement.AddNewXAttribute("image-option-selections", "");

                imageAndDataRecord.Add(imageElement);
            }
            else if (imageFiles == null)
            {
                // A negative or NaN crop height is stored back as 0 on the image before export.
                foreach (var subjectImage in ImageList.Distinct().ToList())
                {
                    XElement imageElement = new XElement("image");
                    imageElement.AddNewXAttribute("filename", subjectImage.Dp2FileName(useOriginalFileNames));

                    string s2 = "";
                    if (subjectImage.OrderImageOptions.Count > 0)
                    {
                        foreach (OrderImageOption oio in subjectImage.OrderImageOptionList)
                        {
                            s2 = s2 + oio.ResourceURL + ",";
                        }

                        if (s2.EndsWith(","))
                            s2 = s2.Substring(0, s2.Length - 1);
                    }
                    if (subjectImage.CropH < 0 || double.IsNaN(subjectImage.CropH))
                        subjectImage.CropH = 0;

                    // Crop fractions become percentages rounded to 5 decimals through N5
                    // formatting, and x and y are written as the centre; CropL 0.1 and CropW 0.5
                    // give crop-x 10 + 25 = 35 and crop-w 50.
                    var cropLeft = double.Parse((subjectImage.CropL * 100).ToString("N5"));
                    var cropTop = double.Parse((subjectImage.CropT * 100).ToString("N5"));
                    var cropWidth = double.Parse((subjectImage.CropW * 100).ToString("N5"));
                    var cropH = double.Parse((subjectImage.CropH * 100).ToString("N5"));
                    imageElement.AddNewXAttribute("crop-x", cropLeft + cropWidth / 2);
                    imageElement.AddNewXAttribute("crop-y", cropTop + cropH / 2);
                    imageElement.AddNewXAttribute("crop-w", cropWidth);
                    imageElement.AddNewXAttribute("crop-h", cropH);

                    if (renderGreenScreen) //For pictopia we render the files and need to always use landscape even if source image is not
                        imageElement.AddNewXAttribute("orientation", 0);
                    else
                        imageElement.AddNewXAttribute("orientation", subjectImage.Orientation);

                    imageElement.AddNewXAttribute("image-option-selections", s2);
                    imageAndDataRecord.Add(imageElement);
                }
            }
            else
            {
                // A mapped file belongs to this subject when the first 14 characters of its
                // destination name appear in an image's dashless SubjectImageGuid; names shorter
                // than 14 characters make Substring throw.
                foreach (var zfp in imageFiles.Where(zfp => { return SubjectImages.Any(si => { return si.SubjectImageGuid.ToString().Replace("-", "").Contains(zfp.DestinationFileName.Substring(0, 14)); }); }).ToList())
                {
                    SubjectImage subjectImage = SubjectImages.First(j => { return j.SubjectImageGuid.ToString().Replace("-", "").Contains(zfp.DestinationFileName.Substring(0, 14)); });

                    XElement imageElement = new XElement("image");
                    imageElement.AddNewXAttribute("filename", zfp.DestinationFileName);
                    string s2 = "";
                    if (subjectImage.OrderImageOptions.Count > 0)
                    {
                        foreach (OrderImageOption oio in subjectImage.OrderImageOptionList)
                        {
                            s2 = s2 + oio.ResourceURL + ",";
                        }

                        if (s2.EndsWith(","))
                            s2 = s2.Substring(0, s2.Length - 1);
                    }
                    if (subjectImage.CropH < 0 || double.IsNaN(subjectImage.CropH))
                        subjectImage.CropH = 0;

                    var cropLeft = double.Parse((subjectImage.CropL * 100).ToString("N5"));
                    var cropTop = double.Parse((subjectImage.CropT * 100).ToString("N5"));
                    var cropWidth = double.Parse((subjectImage.CropW * 100).ToString("N5"));
                    var cropH = double.Parse((subjectImage.CropH * 100).ToString("N5"));
                    imageElement.AddNewXAttribute("crop-x", cropLeft + cropWidth / 2);
                    imageElement.AddNewXAttribute("crop-y", cropTop + cropH / 2);
                    imageElement.AddNewXAttribute("crop-w", cropWidth);
                    imageElement.AddNewXAttribute("crop-h", cropH);

                    if (renderGreenScreen) //For pictopia we render the files and need to always use landscape even if source image is not
                        imageElement.AddNewXAttribute("orientation", 0);
                    else
                        imageElement.AddNewXAttribute("orientation", subjectImage.Orientation);

                    imageElement.AddNewXAttribute("image-option-selections", s2);
                    imageAndDataRecord.Add(imageElement);
                }
            }

            // Organization, project name and project description are added last, after all image
            // elements.
            imageAndDataRecord.AddNewXAttribute("organization_name", _flowProjectDataContext.FlowProject.Organization.OrganizationName);
            imageAndDataRecord.AddNewXAttribute("project_name", _flowProjectDataContext.FlowProject.FlowProjectName);
            imageAndDataRecord.AddNewXAttribute("project_event", _flowProjectDataContext.FlowProject.FlowProjectDesc);

            recordsElement.Add(imageAndDataRecord);
        }

        /// <summary>
        /// Both overloads append the XML elements produced by the subject's order, and reading
        /// SubjectOrder may create that order first.
        /// </summary>
        internal void SupplyOrderData(XElement orderElement, List<OrderPackage> applicableOrderPackages, bool renderGreenScreen, bool useOriginalFileNames)
        {
            IEnumerable<XElement> data = this.SubjectOrder.GetOrderXml(applicableOrderPackages, renderGreenScreen, useOriginalFileNames);
            foreach (var d in data)
            {
                orderElement.Add(d);
            }
        }

        public void SupplyOrderData(XElement orderElement, int productPrimaryKey, string defaultImageName, NordaTiaCatalog nordaTiaCatalog)
        {
            IEnumerable<XElement> data = this.SubjectOrder.GetOrderXml(productPrimaryKey, defaultImageName, nordaTiaCatalog);
            foreach (var d in data)
            {
                orderElement.Add(d);
            }
        }
        #endregion Xceed

        #region Order

        /// <summary>
        /// Takes an existing non-deleted order, or creates and submits one for the given catalog.
        /// This only runs for a saved subject whose SubjectOrder getter still returns null, and the
        /// change notice is raised in every case.
        /// </summary>
        public void SetProductOrder(FlowCatalog flowCatalog)
        {
            if (this.SubjectOrder == null && this.IsNew == false)
            {
                this.SubjectOrder = this.SubjectOrders.FirstOrDefault(o => { return o.IsMarkedForDeletion == false; });
                //If there is no subject order set it to the default for flow project
                if (this.SubjectOrder == null)
                {
                    this.SubjectOrder = new SubjectOrder(flowCatalog, this.SubjectID);
                    this.FlowProjectDataContext.SubjectOrders.InsertOnSubmit(this.SubjectOrder);
                    this.FlowProjectDataContext.SubmitChanges();
                }
                else if (flowCatalog != null)
                    this.SubjectOrder.FlowCatalog = flowCatalog;
            }
            SendPropertyChanged("SubjectOrder");
        }

        public OrderPackage AddOrderPackage(ProductPackage productPackage, bool isOnlineOrder)
        {
            return this.AddOrderPackage(productPackage, false, isOnlineOrder);
        }
        public OrderPackage AddOrderPackage(ProductPackage productPackage, SubjectImage subImage, bool isOnlineOrder)
        {
            return this.AddOrderPackage(productPackage, false, "", subImage, isOnlineOrder);
        }

        public OrderPackage AddOrderPackage(ProductPackage productPackage, bool deferSave, bool isOnlineOrder)
        {
            return this.AddOrderPackage(productPackage, false, "", null, isOnlineOrder);
        }

        /// <summary>
        /// Adds a package, or raises the quantity of a matching one. A match is a non-online
        /// package with no lab order, the same product package and the same first image (the
        /// current list item when subImage is null), and it is only reused when a current item
        /// exists and is not greenscreen.
        /// </summary>
        public OrderPackage AddOrderPackage(ProductPackage productPackage, bool deferSave, string PackageImageType, SubjectImage subImage, bool isOnlineOrder)
        {
            var op = this.SubjectOrder.OrderPackages.FirstOrDefault(p => {
                return p.IsOnlineOrder == false && p.LabOrderID == null && p.ProductPackageGuid == productPackage.ProductPackageGuid && (p.FirstImage == subImage || (subImage == null && p.FirstImage == ImageList.CurrentItem)) && p.IsOnlineOrder == isOnlineOrder;
            });
            // For example, adding the same package twice for a non-greenscreen current image gives
            // one package with quantity 2; for greenscreen images, each add creates a separate
            // package.
            if (op != null && ImageList.CurrentItem != null && !ImageList.CurrentItem.IsGreenscreen) //we already have it, so lets modify the quanity.
            {
                op.Qty = op.Qty + 1;
                op.ModifyDate = DateTime.Now;
                UpdatePackageSummary();
                return op;
            }
            else
            {
                // The first package of an empty order resets Directshipment to false.
                if (this.SubjectOrder.OrderPackages.Count() == 0)
                    this.SubjectOrder.Directshipment = false;
                OrderPackage xrOrderPackage = this.SubjectOrder.AddOrderPackage(productPackage, PackageImageType, subImage);
                xrOrderPackage.Qty = 1;

                // With deferSave false, changes are submitted before and after the summary update,
                // and the master context is submitted too; the filtered package list is refreshed
                // in every case.
                if (deferSave == false)
                    this.FlowProjectDataContext.SubmitChanges();

                SendPropertyChanged("SubjectOrder");
                if (!SubjectOrders.Contains(this.SubjectOrder))
                    SubjectOrders.Add(this.SubjectOrder);

                UpdatePackageSummary();

                if (deferSave == false)
                {

                    this.FlowProjectDataContext.SubmitChanges();
                    this.FlowProjectDataContext.FlowMasterDataContext.SubmitChanges();

                    this.FlowProjectDataContext.SubmitChanges();
                }
                this.FlowProjectDataContext.UpdateFilteredOrderPackages();

                return xrOrderPackage;
            }
        }

        public void AddCatalogOption(FlowCatalogOption flowCatalogOption)
        {
            AddCatalogOption(flowCatalogOption, false);
        }

        /// <summary>
        /// Image options go to the current item in ImageList, which must be set, and subject-order
        /// options go to the order; options of neither kind change nothing but still refresh the
        /// order and may submit.
        /// </summary>
        public void AddCatalogOption(FlowCatalogOption flowCatalogOption, bool deferSave)
        {
            if (flowCatalogOption.IsImageOption == true)
            {
                ImageList.CurrentItem.AddCatalogOption(flowCatalogOption);
            }
            else if (flowCatalogOption.IsSubjectOrderOption == true)
            {
                SubjectOrder.AddCatalogOption(flowCatalogOption);
            }

            SubjectOrder.RefreshOrderDetails();
            SendPropertyChanged("SubjectOrder");

            // The order is added to SubjectOrders when it is missing there, so it is linked to
            // this subject before submit.
            if (!SubjectOrders.Contains(SubjectOrder))
                SubjectOrders.Add(SubjectOrder);

            if (deferSave == false)
            {
                FlowProjectDataContext.SubmitChanges();
                FlowProjectDataContext.FlowMasterDataContext.SubmitChanges();
            }
        }

        public void RemoveCatalogOption(OrderImageOption orderImageOption)
        {
            RemoveCatalogOption(orderImageOption, true);
        }

        /// <summary>
        /// The image guid is found before removal by matching ResourceURL among this subject's
        /// images; First throws when no image holds that URL.
        /// </summary>
        public void RemoveCatalogOption(OrderImageOption orderImageOption, bool addToDelItems)
        {
            Guid imgGuid = this.SubjectImages.First(si => { return si.OrderImageOptions.Any(oio => { return oio.ResourceURL == orderImageOption.ResourceURL; }); }).SubjectImageGuid.Value;

            orderImageOption.SubjectImage.RemoveCatalogOption(orderImageOption);
            SubjectOrder.RefreshOrderDetails();

            SendPropertyChanged("SubjectOrder");

            // With addToDelItems set, a deleted-option record is queued with the URL and image
            // guid, and it is not submitted here.
            if (addToDelItems)
            {
                DeletedOrderImageOption dsoo = new DeletedOrderImageOption();
                dsoo.DeleteDate = DateTime.Now;
                dsoo.ResourceURL = orderImageOption.ResourceURL;
                dsoo.SubjectImageGuid = imgGuid;

                FlowProjectDataContext.DeletedOrderImageOptions.InsertOnSubmit(dsoo);
            }
        }

        public void RemoveCatalogOption(OrderSubjectOrderOption orderSubjectOrderOption)
        {
            RemoveCatalogOption(orderSubjectOrderOption, true);
        }

        /// <summary>
        /// Removes a subject-order option and, when asked, queues a deletion record keyed by the
        /// subject guid instead of an image guid.
        /// </summary>
        public void RemoveCatalogOption(OrderSubjectOrderOption orderSubjectOrderOption, bool addToDelItems)
        {
            SubjectOrder.RemoveCatalogOption(orderSubjectOrderOption);
            SubjectOrder.RefreshOrderDetails();

            SendPropertyChanged("SubjectOrder");

            if (addToDelItems)
            {
                DeletedSubjectOrderOption dso = new DeletedSubjectOrderOption();
                dso.DeleteDate = DateTime.Now;
                dso.ResourceURL = orderSubjectOrderOption.ResourceURL;
                dso.SubjectGuid = SubjectGuid;

                FlowProjectDataContext.DeletedSubjectOrderOptions.InsertOnSubmit(dso);
            }
        }

        /// <summary>
        /// Passes through the two-argument overload with isOnlineOrder false, so the copy is a
        /// manual order for the same product package on the current image.
        /// </summary>
        public void DuplicateOrderPackage(OrderPackage orderPackage)
        {
            AddOrderPackage(orderPackage.ProductPackage, false);
        }

        /// <summary>
        /// Removes the package and submits, refreshes the summary, resets Directshipment once no
        /// packages remain, and submits again.
        /// </summary>
        public void RemoveOrderPackage(OrderPackage orderPackage)
        {
            SubjectOrder.RemoveOrderPackage(orderPackage, _flowProjectDataContext);
            FlowProjectDataContext.SubmitChanges();

            UpdatePackageSummary();

            if (SubjectOrder.OrderPackages.Count() == 0)
                SubjectOrder.Directshipment = false;
            FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Clears packages of the chosen kinds, and replaces the order with a fresh one from the
        /// project catalog once it has no packages left.
        /// </summary>
        public void ClearOrder(bool manualOrders, bool onlineOrders)
        {
            // This fallback looks up any order with this SubjectID, including ones marked for
            // deletion, unlike the SubjectOrder getter.
            if (this.SubjectOrder == null)
                this.SubjectOrder = this.FlowProjectDataContext.SubjectOrders.FirstOrDefault(o => o.SubjectID == SubjectID);

            if (this.SubjectOrder == null) //in rare cases where the order is null
                return;

            DeleteOrders(manualOrders, onlineOrders);
            FlowProjectDataContext.SubmitChanges();

            // Clearing the field lets SetProductOrder pick or create the order again; if that
            // leaves it null, the following OrderPackages read throws.
            if (this.SubjectOrder.OrderPackages.Count() == 0)
            {
                this.SubjectOrder = null;
                SetProductOrder(this.FlowProjectDataContext.FlowProject.FlowCatalog);
            }


            SendPropertyChanged("SubjectOrder");
            if (this.SubjectOrder.OrderPackages.Count() == 0)
                SubjectOrder.Directshipment = false;
            FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Builds an unsaved copy in another project's context. The copy is new, so a save inserts
        /// it as another row, while it keeps this subject's guid, dates, Sydevex fields and field
        /// values.
        /// </summary>
        internal Subject Clone(FlowProject rootProject)
        {
            Subject s = new Subject(rootProject.FlowProjectDataContext);

            s.FlowProjectGuid = this.FlowProjectGuid;
            // The copy's fresh guid from InitializeNew is replaced with this subject's guid.
            s.SubjectGuid = this.SubjectGuid;
            s.DateCreated = this.DateCreated;
            s.DateModified = this.DateModified;
            s.SydevexSubjectID = this.SydevexSubjectID;
            s.ReSydevex = this.ReSydevex;
            // Each value is copied by field name, so the target project must have a field with
            // every name this subject has.
            foreach (SubjectDatum d in this.SubjectData)
            {
                s.SubjectData[d.Field].Value = d.Value;
            }
            return s;
        }

        internal void MergeOrder(Subject subject, FlowCatalog flowCatalog)
        {
            this.SubjectOrder.Merge(subject, flowCatalog, this.FlowProjectDataContext);
        }

        /// <summary>
        /// Deletes cached greenscreen files for this subject's images, retrying up to 20 times.
        /// After an error it forces garbage collection and waits for finalizers so that open file
        /// handles can be released.
        /// </summary>
        public void ClearGSCache(string GSCache)
        {
            int TryCount = 0;
            // Setting TryCount to 30 after a full pass ends the loop; a missing cache folder
            // returns at once.
            while (TryCount++ < 20)
            {
                try
                {
                    if (GSCache == null)
                    {
                        var img = ImageList.FirstOrDefault();
                        if (img != null)
                        {
                            GSCache = GS.GetCacheDirectory(img.ImagePathFullRes);
                        }
                    }
                    if (!Directory.Exists(GSCache))
                        return;
                    foreach (var img in ImageList)
                    {
                        // Files are matched by the image name without its last four characters, so
                        // "IMG_001.jpg" removes every cached file whose name starts with
                        // "IMG_001".
                        string id = img.ImageFileName.Substring(0, img.ImageFileName.Length - 4);
                        foreach (var fn in Directory.GetFiles(GSCache))
                        {
                            if (new FileInfo(fn).Name.StartsWith(id))
                                File.Delete(fn);
                        }
                    }
                    TryCount = 30;
                }
                catch (Exception)
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }
        }

        /// <summary>
        /// Drops the cached option list so the next read rebuilds it from the images.
        /// </summary>
        internal void UpdateOrderImageOptionList()
        {
            _orderImageOptionList = null;
            SendPropertyChanged("OrderImageOptionList");
        }

        public bool HasGroupImage
        {
            get
            {
                foreach (var si in this.SubjectImages)
                {
                    if (si.IsGroupImage)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes only thumbnail files, those whose path contains a thumbnails folder and differs
        /// from the full-resolution path, and then has each image reload.
        /// </summary>
        public void ClearThumbnails()
        {
            foreach (var si in this.SubjectImages)
            {
                if (si.ImagePath.Contains(@"\thumbnails\") && si.ImagePath != si.ImagePathFullRes)
                {
                    File.Delete(si.ImagePath);
                    si.RefreshImage();
                }
            }
        }
        #endregion Order
    }
}
