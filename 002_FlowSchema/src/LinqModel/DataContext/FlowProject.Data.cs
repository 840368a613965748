using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using System.Xml.Linq;
using Flow.Lib;
using Flow.Lib.Helpers;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Getting subject data out of the project (data files, image match exports, report data,
	/// order files) and into it (data import).
	/// </summary>
	public partial class FlowProject
	{
		#region Data exports

		/// <summary>
		/// The subjects' field values, one row a subject and one column a field (by display
		/// name). A null list means all subjects.
		/// </summary>
		public DataTable GetBasicDataExport(List<Subject> subjects)
		{
			DataTable table = new DataTable("Subject");
			List<ProjectSubjectField> fields = this.ProjectSubjectFieldList.ToList();
			foreach (ProjectSubjectField field in fields)
			{
				table.Columns.Add(field.ProjectSubjectFieldDisplayName);
			}

			foreach (Subject subject in subjects ?? this.SubjectList.ToList())
			{
				DataRow row = table.NewRow();
				foreach (ProjectSubjectField field in fields)
				{
					row[field.ProjectSubjectFieldDisplayName] = subject.GetDataFieldValue(field.ProjectSubjectFieldDisplayName);
				}
				table.Rows.Add(row);
			}
			return table;
		}

		/// <summary>
		/// One row per exported image with its subject's field values, for image matching. Without
		/// useAllImages a subject gives the images of the chosen image type (its primary image when
		/// no type is chosen). With groupPhoto each row also names the subject's group photo, and
		/// imageFileNames (the files the export copies) takes it too.
		/// </summary>
		public DataTable GetExportData(ProjectImageType imageType, bool groupPhoto, out IEnumerable<string> imageFileNames, out List<string> greenScreenBgs, bool useAllImages, List<Subject> subjects)
		{
			return BuildExportData(imageType, groupPhoto, out imageFileNames, out greenScreenBgs, useAllImages, subjects, false);
		}

		/// <summary>
		/// GetExportData with BluePrint's column names: the field names without spaces, starting
		/// in lower case ("lastName", "imageName").
		/// </summary>
		public DataTable GetExportDataBluePrint(ProjectImageType imageType, bool groupPhoto, out IEnumerable<string> imageFileNames, out List<string> greenScreenBgs, bool useAllImages, List<Subject> subjects)
		{
			return BuildExportData(imageType, groupPhoto, out imageFileNames, out greenScreenBgs, useAllImages, subjects, true);
		}

		private DataTable BuildExportData(ProjectImageType imageType, bool groupPhoto, out IEnumerable<string> imageFileNames, out List<string> greenScreenBgs, bool useAllImages, List<Subject> subjects, bool bluePrint)
		{
			Func<string, string> name = n => bluePrint ? BluePrintName(n) : n;

			DataTable table = new DataTable("Export");
			List<ProjectSubjectField> fields = this.ProjectSubjectFieldList.ToList();
			foreach (ProjectSubjectField field in fields)
			{
				table.Columns.Add(name(field.ProjectSubjectFieldDisplayName));
			}
			table.Columns.Add(name("Image Name"));
			table.Columns.Add(name("Image Type"));
			table.Columns.Add(name("Source Computer"));
			table.Columns.Add(name("Date Assigned"), typeof(DateTime));
			table.Columns.Add(name("Green Screen Background"));
			if (groupPhoto)
			{
				table.Columns.Add(name("Group Photo"));
			}

			List<string> names = new List<string>();
			List<string> backgrounds = new List<string>();

			foreach (Subject subject in subjects ?? this.SubjectList.ToList())
			{
				List<SubjectImage> images = subject.SubjectImages.Where(i => !i.IsSuppressed && !i.IsGroupImage).ToList();
				if (!useAllImages)
				{
					images = (imageType == null)
						? images.Where(i => i.IsPrimary).ToList()
						: images.Where(i => i.SubjectImageTypes.Any(t => t.ProjectImageTypeID == imageType.ProjectImageTypeID && t.IsAssigned)).ToList();
				}

				SubjectImage groupImage = subject.SubjectImages.FirstOrDefault(i => i.IsGroupImage);
				if (groupPhoto && images.Count > 0 && groupImage != null && !names.Contains(groupImage.ImageFileName))
				{
					names.Add(groupImage.ImageFileName); // the group photo the rows name is exported with them
				}

				foreach (SubjectImage image in images)
				{
					DataRow row = table.NewRow();
					foreach (ProjectSubjectField field in fields)
					{
						row[name(field.ProjectSubjectFieldDisplayName)] = subject.GetDataFieldValue(field.ProjectSubjectFieldDisplayName);
					}
					row[name("Image Name")] = image.ImageFileName;
					row[name("Image Type")] = String.Join(";", image.SubjectImageTypes.Where(t => t.IsAssigned && t.ProjectImageType != null).Select(t => t.ProjectImageType.ProjectImageTypeDesc));
					row[name("Source Computer")] = image.SourceComputer;
					row[name("Date Assigned")] = (object)image.DateAssigned ?? DBNull.Value;

					string background = BackgroundPath(image);
					row[name("Green Screen Background")] = background == null ? "" : Path.GetFileName(background);
					if (background != null && !backgrounds.Contains(background))
					{
						backgrounds.Add(background);
					}
					if (groupPhoto)
					{
						row[name("Group Photo")] = groupImage == null ? "" : groupImage.ImageFileName;
					}

					table.Rows.Add(row);
					names.Add(image.ImageFileName);
				}
			}

			imageFileNames = names;
			greenScreenBgs = backgrounds;
			return table;
		}

		/// <summary>
		/// The background file a green screen image is composed on: its own, or the project's
		/// default. Null for an image without green screen settings.
		/// </summary>
		private string BackgroundPath(SubjectImage image)
		{
			if (String.IsNullOrEmpty(image.GreenScreenSettings) || this.IsGreenScreen != true)
			{
				return null;
			}
			string background = String.IsNullOrEmpty(image.GreenScreenBackground) ? this.DefaultGreenScreenBackground : image.GreenScreenBackground;
			if (String.IsNullOrEmpty(background))
			{
				return null;
			}
			if (!File.Exists(background) && this.FlowMasterDataContext != null)
			{
				var known = this.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault(b => b.FileName == Path.GetFileName(background));
				background = (known == null) ? null : known.FullPath;
			}
			return background;
		}

		private static string BluePrintName(string displayName)
		{
			string compact = displayName.Replace(" ", "");
			return compact.Length == 0 ? compact : Char.ToLowerInvariant(compact[0]) + compact.Substring(1);
		}

		/// <summary>
		/// The images an order sends to the lab, one row each, with the subject's fields and the
		/// packages of the order that use the image.
		/// </summary>
		public DataTable GetLimitedExportData(List<SubjectImagePlus> images, List<OrderPackage> orderPackages, bool renderGreenscreen)
		{
			DataTable table = new DataTable("Export");
			List<ProjectSubjectField> fields = this.ProjectSubjectFieldList.ToList();
			table.Columns.Add("Image Name");
			foreach (ProjectSubjectField field in fields)
			{
				table.Columns.Add(field.ProjectSubjectFieldDisplayName);
			}
			table.Columns.Add("Packages");
			table.Columns.Add("Green Screen Background");

			foreach (SubjectImagePlus plus in images)
			{
				SubjectImage image = plus.SubjectImage;
				Subject subject = image.Subject;
				DataRow row = table.NewRow();
				row["Image Name"] = plus.NewImageName ?? image.ImageFileName;
				foreach (ProjectSubjectField field in fields)
				{
					row[field.ProjectSubjectFieldDisplayName] = subject.GetDataFieldValue(field.ProjectSubjectFieldDisplayName);
				}
				IEnumerable<OrderPackage> packages = (orderPackages ?? new List<OrderPackage>())
					.Where(p => p.SubjectOrder != null && p.SubjectOrder.SubjectID == subject.SubjectID);
				row["Packages"] = String.Join(";", packages.Select(p => p.ProductPackageDesc));
				row["Green Screen Background"] = (renderGreenscreen || plus.Background == null) ? "" : Path.GetFileName(plus.Background);
				table.Rows.Add(row);
			}
			return table;
		}

		/// <summary>
		/// A copy of the project's tables for reports run on exported data: each table of the
		/// project database under its own name, the Subject table with its fields under their
		/// column names. With the project columns each subject row also carries the project's
		/// name, description and date.
		/// </summary>
		public DataSet GetCustomReportDataSet(bool withProjectColumns)
		{
			DataSet dataSet = new DataSet("FlowProject");
			using (SqlCeConnection connection = new SqlCeConnection(this.ConnectionString))
			{
				connection.Open();
				foreach (var metaTable in this.FlowProjectDataContext.Mapping.GetTables())
				{
					SqlCeDataAdapter adapter = new SqlCeDataAdapter();
					adapter.SelectCommand = new SqlCeCommand("SELECT * FROM [" + metaTable.TableName + "]", connection);
					adapter.Fill(dataSet, metaTable.TableName);
				}
				connection.Close();
			}

			DataTable subjects = dataSet.Tables["Subject"];
			if (withProjectColumns && subjects != null)
			{
				subjects.Columns.Add("FlowProjectName");
				subjects.Columns.Add("FlowProjectDesc");
				subjects.Columns.Add("DateCreated_Project");
				foreach (DataRow row in subjects.Rows)
				{
					row["FlowProjectName"] = this.FlowProjectName;
					row["FlowProjectDesc"] = this.FlowProjectDesc;
					row["DateCreated_Project"] = this.DateCreated.ToShortDateString();
				}
			}
			return dataSet;
		}

		/// <summary>
		/// Writes the project's subjects, images and orders as JSON into the project folder, so an
		/// exported archive carries them in a readable form.
		/// </summary>
		public void GenerateExportData()
		{
			List<ProjectSubjectField> fields = this.ProjectSubjectFieldList.ToList();
			var data = new
			{
				ProjectGuid = this.FlowProjectGuid,
				ProjectName = this.FlowProjectName,
				ProjectDesc = this.FlowProjectDesc,
				Organization = this.OrganizationName,
				DateCreated = this.DateCreated,
				Subjects = this.SubjectList.Select(s => new
				{
					SubjectGuid = s.SubjectGuid,
					Fields = fields.ToDictionary(f => f.ProjectSubjectFieldDisplayName, f => s.GetDataFieldValue(f.ProjectSubjectFieldDisplayName)),
					Images = s.SubjectImages.Select(i => new { i.ImageFileName, i.ImageOriginalFileName, i.IsPrimary, i.DateAssigned }).ToList(),
					Orders = s.SubjectOrders.SelectMany(o => o.OrderPackages).Select(p => new { p.ProductPackageDesc, p.Qty, p.AddDate, p.LabOrderID }).ToList()
				}).ToList()
			};

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			serializer.MaxJsonLength = int.MaxValue;
			File.WriteAllText(Path.Combine(this.DirPath, this.FileSafeProjectName + ".json"), serializer.Serialize(data));
		}

		/// <summary>
		/// The project and organization data the layout designer fills its fields from.
		/// </summary>
		public XDocument GenerateProjectDataXml()
		{
			Organization organization = this.Organization;
			Organization studio = this.Studio;
			return new XDocument(
				new XElement("Project",
					new XAttribute("ProjectName", this.FlowProjectName ?? ""),
					new XAttribute("ProjectDesc", this.FlowProjectDesc ?? ""),
					new XAttribute("DateCreated", this.DateCreated.ToShortDateString()),
					new XAttribute("DueDate", this.DueDate.HasValue ? this.DueDate.Value.ToShortDateString() : ""),
					new XAttribute("PrincipalName", this.PrincipalName ?? ""),
					new XElement("Organization",
						new XAttribute("Name", organization == null ? "" : organization.OrganizationName ?? ""),
						new XAttribute("City", organization == null ? "" : organization.OrganizationCity ?? ""),
						new XAttribute("StateCode", organization == null ? "" : organization.OrganizationStateCode ?? "")),
					new XElement("Studio",
						new XAttribute("Name", studio == null ? "" : studio.OrganizationName ?? ""),
						new XAttribute("LabCustomerID", studio == null ? "" : studio.LabCustomerID ?? ""))));
		}

		#endregion

		#region Lab order file

		/// <summary>
		/// Writes an order file for the lab into saveOrderExportPath (or, when it is null, queues it
		/// in the lab order queue as order_&lt;id&gt;): the subjects' records and
		/// their orders as XML, with the images the orders use copied alongside. Only packages not
		/// sent yet are taken, unless the order filter names a sent order ("id - date") or all
		/// orders; afterwards the taken packages are marked as sent. Returns false with a message
		/// when there is nothing to send or the file cannot be written.
		/// </summary>
		public bool SubmitOrder(bool includeAllSubjects, string saveOrderExportPath, string sortField1, string sortField2, string orderFilter,
			List<Subject> subjects, List<OrderPackage> orderPackages, string labOrderID, NotificationProgressInfo progressInfo, Organization shippingOrganization,
			bool renderGreenScreen, bool useOriginalFileNames, ref string message)
		{
			try
			{
				List<OrderPackage> packages = orderPackages ?? SelectOrderPackages(orderFilter);
				List<Subject> orderSubjects = (subjects ?? this.SubjectList.ToList())
					.Where(s => includeAllSubjects || packages.Any(p => p.SubjectOrder != null && p.SubjectOrder.SubjectID == s.SubjectID))
					.ToList();
				orderSubjects = SortSubjects(orderSubjects, sortField1, sortField2);

				if (packages.Count == 0 && !includeAllSubjects)
				{
					message = "There are no orders to submit.";
					return false;
				}

				int orderID = (labOrderID == null) ? (int)(DateTime.Now.Ticks % 100000000) : Convert.ToInt32(labOrderID);
				// Without a folder (Submit rather than Save) the order goes into the lab order queue.
				bool queue = (saveOrderExportPath == null);
				if (queue)
				{
					saveOrderExportPath = Path.Combine(this.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory, "order_" + orderID);
				}
				XElement records = new XElement("records");
				XElement orders = new XElement("orders");
				string imageDir = queue ? saveOrderExportPath : Path.Combine(saveOrderExportPath, "images"); // the queue sends a folder's own files
				Directory.CreateDirectory(imageDir);

				if (progressInfo != null)
				{
					progressInfo.Update("Writing order for subject {0} of {1}", 0, orderSubjects.Count, 1, true);
				}
				foreach (Subject subject in orderSubjects)
				{
					subject.SupplyOrderProjectData(records, null, false, packages, renderGreenScreen, useOriginalFileNames);
					subject.SupplyOrderData(orders, packages, renderGreenScreen, useOriginalFileNames);
					foreach (SubjectImage image in subject.SubjectImages.Where(i => File.Exists(i.ImagePathFullRes)))
					{
						string destination = Path.Combine(imageDir, image.Dp2FileName(useOriginalFileNames));
						if (!File.Exists(destination))
						{
							File.Copy(image.ImagePathFullRes, destination);
						}
					}
					if (progressInfo != null)
					{
						progressInfo++;
					}
				}

				Organization shipTo = shippingOrganization ?? this.Studio;
				XDocument orderDocument = new XDocument(
					new XElement("order",
						new XAttribute("id", orderID),
						new XAttribute("project", this.FlowProjectName ?? ""),
						new XAttribute("customer", shipTo == null ? "" : shipTo.LabCustomerID ?? ""),
						new XAttribute("date", DateTime.Now.ToString("s")),
						records,
						orders));
				orderDocument.Save(Path.Combine(saveOrderExportPath, this.FileSafeProjectName + "_" + orderID + ".xml"));
				if (queue)
				{
					this.FlowMasterDataContext.OrderUploadHistories.InsertOnSubmit(new OrderUploadHistory { LabOrderId = orderID.ToString(), CreateDate = DateTime.Now, ProjectName = this.FlowProjectName,
						ProjectGuid = this.FlowProjectGuid.ToString(), ComputerName = Environment.MachineName, IsImageMatchExport = false, SubjectCount = orderSubjects.Count, PackageCount = packages.Count });
					this.FlowMasterDataContext.SubmitChanges();
					File.WriteAllText(Path.Combine(saveOrderExportPath, "done.txt"), "");
				}

				foreach (OrderPackage package in packages.Where(p => p.LabOrderID == null))
				{
					package.LabOrderID = orderID;
					package.LabOrderDate = DateTime.Now;
					package.ModifyDate = DateTime.Now;
				}
				this.FlowProjectDataContext.SubmitChanges();

				if (progressInfo != null)
				{
					progressInfo.Complete("Order " + orderID + " written");
				}
				message = "Order " + orderID + " written to " + saveOrderExportPath;
				return true;
			}
			catch (Exception ex)
			{
				logger.ErrorException("Submitting the order failed", ex);
				message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// The packages an order filter names: "All Orders" (the export panel's "All"), the new (unsent) ones by default, the
		/// new online orders, or a sent lab order given as "id - date".
		/// </summary>
		private List<OrderPackage> SelectOrderPackages(string orderFilter)
		{
			List<OrderPackage> all = this.FlowProjectDataContext.FilteredOrderPackages.ToList();
			if (orderFilter == "All Orders" || orderFilter == "All")
			{
				return all;
			}
			if (orderFilter == "New Online Orders")
			{
				return all.Where(p => p.LabOrderID == null && p.IQOrderID != null).ToList();
			}
			if (orderFilter != null && orderFilter.Contains(" - "))
			{
				string id = orderFilter.Substring(0, orderFilter.IndexOf(" - ", StringComparison.Ordinal));
				return all.Where(p => p.LabOrderID != null && p.LabOrderID.ToString() == id).ToList();
			}
			return all.Where(p => p.LabOrderID == null).ToList();
		}

		private static List<Subject> SortSubjects(List<Subject> subjects, string sortField1, string sortField2)
		{
			return subjects
				.OrderBy(s => String.IsNullOrEmpty(sortField1) ? "" : s.GetDataFieldValue(sortField1))
				.ThenBy(s => String.IsNullOrEmpty(sortField2) ? "" : s.GetDataFieldValue(sortField2))
				.ThenBy(s => s.GetDataFieldValue("Last Name"))
				.ThenBy(s => s.GetDataFieldValue("First Name"))
				.ToList();
		}

		#endregion

		#region Data import

		/// <summary>
		/// Imports subject rows. Source columns go to the fields the mappings name; fields the
		/// mappings bring in that the project lacks are added first. A row matching an existing
		/// subject on the mappings' key fields updates it; other rows become new subjects when
		/// unmatched rows are imported (always, without key fields). An image column names a file
		/// in imageDirectory that is assigned to the subject, a package column orders packages
		/// ("map-count;map-count"). Returns the problems met, one message each.
		/// </summary>
		public List<string> ImportData(ImportColumnPairCollection<ProjectSubjectField> mappings, DataTable sourceData, NotificationProgressInfo progressInfo, Dispatcher dispatcher,
			string imageDirectory, string imageField, bool force8x10Crop, string packageField, FlowCatalog flowCatalog, string packageImageField)
		{
			List<string> issues = new List<string>();
			Action<Action> onUiThread = a => { if (dispatcher != null) dispatcher.Invoke(DispatcherPriority.Normal, a); else a(); };

			onUiThread(() => AddImportedFields(mappings));

			List<ImportColumnPair<ProjectSubjectField>> included = mappings.Where(m => m.IncludeColumn && !m.ImportSchemaOnly).ToList();
			List<ImportColumnPair<ProjectSubjectField>> keys = mappings.KeyFields;
			Dictionary<string, Subject> byKey = new Dictionary<string, Subject>();
			if (keys.Count > 0)
			{
				foreach (Subject subject in this.SubjectList)
				{
					string key = String.Join("\u0001", keys.Select(k => subject.GetDataFieldValue(k.DestinationFieldDisplayName).Trim().ToLowerInvariant()));
					if (!byKey.ContainsKey(key))
					{
						byKey.Add(key, subject);
					}
				}
			}

			if (progressInfo != null)
			{
				progressInfo.Update("Importing subject {0} of {1}", 0, sourceData.Rows.Count, 1, true);
			}

			int rowNumber = 0;
			foreach (DataRow row in sourceData.Rows)
			{
				rowNumber++;
				try
				{
					Subject subject = null;
					if (keys.Count > 0)
					{
						string key = String.Join("\u0001", keys.Select(k => row[k.SourceField.SubjectFieldDisplayName].ToString().Trim().ToLowerInvariant()));
						byKey.TryGetValue(key, out subject);
					}

					if (subject == null && keys.Count > 0 && !mappings.ImportUnmatched)
					{
						continue;
					}

					bool isNew = (subject == null);
					onUiThread(() =>
					{
						Subject target = subject ?? Subject.CreateNewSubject(this);
						foreach (ImportColumnPair<ProjectSubjectField> mapping in included)
						{
							object value = row[mapping.SourceField.SubjectFieldDisplayName];
							if (!isNew && (value == DBNull.Value || value.ToString().Trim().Length == 0))
							{
								continue;
							}
							target.SubjectData[mapping.DestinationFieldDisplayName].Value = value;
						}
						target.FlowProjectGuid = this.FlowProjectGuid;
						target.FlagForMerge = true;
						if (isNew)
						{
							target.SaveNewFast();
						}
						else
						{
							target.IsDirty = true;
							target.Save();
						}
						subject = target;
					});

					if (!String.IsNullOrEmpty(imageField) && !String.IsNullOrEmpty(imageDirectory))
					{
						ImportImage(subject, row[imageField].ToString(), imageDirectory, force8x10Crop, issues, onUiThread);
					}
					if (!String.IsNullOrEmpty(packageField) && flowCatalog != null)
					{
						string packageImage = String.IsNullOrEmpty(packageImageField) ? null : row[packageImageField].ToString();
						onUiThread(() => ImportPackages(subject, row[packageField].ToString(), packageImage, flowCatalog, issues));
					}
				}
				catch (Exception ex)
				{
					issues.Add("Row " + rowNumber + ": " + ex.Message);
				}

				if (progressInfo != null)
				{
					progressInfo++;
				}
			}

			onUiThread(() =>
			{
				this.FlowProjectDataContext.SubmitChanges();
				UpdateSubjectsNoGroup();
				SendPropertyChanged("SubjectList");
			});

			if (progressInfo != null)
			{
				progressInfo.Complete("Import complete");
			}
			return issues;
		}

		/// <summary>
		/// Adds to the project the fields that mappings bring in and the project lacks.
		/// </summary>
		private void AddImportedFields(ImportColumnPairCollection<ProjectSubjectField> mappings)
		{
			bool added = false;
			foreach (ImportColumnPair<ProjectSubjectField> mapping in mappings.Where(m => m.IncludeColumn))
			{
				ProjectSubjectField field = mapping.DestinationField;
				if (this.FlowProjectDataContext.ProjectSubjectFields.Any(f => f.ProjectSubjectFieldDisplayName == field.ProjectSubjectFieldDisplayName))
				{
					continue;
				}
				this.FlowProjectDataContext.AddSubjectTableColumn(field);
				this.ProjectSubjectFieldList.Add(field); // inserts it too; the loaded field list shows it
				added = true;
			}

			if (added)
			{
				this.FlowProjectDataContext.SubmitChangesLocal();
				this.FlowProjectDataContext.UpdateAllSubjectData();
				SendPropertyChanged("ProjectSubjectFieldList");
			}
		}

		private void ImportImage(Subject subject, string fileName, string imageDirectory, bool force8x10Crop, List<string> issues, Action<Action> onUiThread)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				return;
			}
			string source = Path.Combine(imageDirectory, fileName);
			if (!File.Exists(source))
			{
				issues.Add("Image not found for " + subject.FormalFullName + ": " + source);
				return;
			}

			onUiThread(() =>
			{
				string destination = subject.AssignImage(Path.GetFileName(source), this.FlowMasterDataContext.LoginID);
				Directory.CreateDirectory(Path.GetDirectoryName(destination));
				File.Copy(source, destination, true);
				if (force8x10Crop)
				{
					SubjectImage image = subject.SubjectImages.FirstOrDefault(i => i.ImagePath == destination);
					if (image != null)
					{
						image.AutoCrop("8x10 | 10x8");
					}
				}
			});
		}

		/// <summary>
		/// Orders the packages a package cell names: entries separated by ';', each "map-count",
		/// where the map may be followed by ",..." which is ignored.
		/// </summary>
		private void ImportPackages(Subject subject, string packages, string packageImage, FlowCatalog flowCatalog, List<string> issues)
		{
			SubjectImage image = String.IsNullOrEmpty(packageImage) ? null
				: subject.SubjectImages.FirstOrDefault(i => i.ImageOriginalFileName == packageImage || i.ImageFileName == packageImage);

			foreach (string entry in packages.Split(';').Where(e => e.Contains("-")))
			{
				string map = entry.Substring(0, entry.LastIndexOf('-')).Split(',')[0].Trim();
				int count;
				if (!int.TryParse(entry.Substring(entry.LastIndexOf('-') + 1).Trim(), out count))
				{
					count = 1;
				}
				ProductPackage productPackage = flowCatalog.ProductPackages.FirstOrDefault(p => p.Map == map);
				if (productPackage == null)
				{
					issues.Add("Package " + map + " of " + subject.FormalFullName + " is not in the catalog");
					continue;
				}
				for (int i = 0; i < count; i++)
				{
					subject.AddOrderPackage(productPackage, image, false);
				}
			}
		}

		#endregion
	}
}
