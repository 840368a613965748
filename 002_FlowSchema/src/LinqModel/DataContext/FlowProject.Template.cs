using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Setting up a project database from a template, keeping its Subject table's columns in step
	/// with its fields, readying it to travel (control tables) and merging another copy into it.
	/// </summary>
	public partial class FlowProject
	{
		#region From a template

		/// <summary>
		/// Fills a new project database (a copy of FlowProjectTemplate.sdf) from a project
		/// template: subject fields with their Subject table columns, image types, organizational
		/// structure and event triggers, plus the project's own record.
		/// </summary>
		public void InitializeProjectFromTemplate(ProjectTemplate projectTemplate)
		{
			if (this.FlowProjectDataContext == null)
			{
				Connect(this.FlowMasterDataContext);
			}
			FlowProjectDataContext context = this.FlowProjectDataContext;

			if (projectTemplate != null)
			{
				this.FlowProjectTemplateID = projectTemplate.ProjectTemplateID;
				this.FlowProjectTemplateGuid = projectTemplate.ProjectTemplateGuid;
				this.FlowProjectTemplateShortDescription = projectTemplate.ShortDescription;
				if (this.FlowCatalogID == null && projectTemplate.FlowCatalogID != null)
				{
					this.FlowCatalogID = projectTemplate.FlowCatalogID;
				}

				foreach (ProjectTemplateSubjectField templateField in projectTemplate.ProjectTemplateSubjectFields.OrderBy(f => f.ProjectTemplateSubjectFieldID))
				{
					if (context.ProjectSubjectFields.Any(f => f.ProjectSubjectFieldDisplayName == templateField.ProjectTemplateSubjectFieldDisplayName))
					{
						continue;
					}
					context.ProjectSubjectFields.InsertOnSubmit(new ProjectSubjectField(templateField.ProjectTemplateSubjectFieldDisplayName, templateField.SubjectFieldDataType, templateField.FieldDataSize,
						templateField.IsSystemField, templateField.IsKeyField, templateField.IsRequiredField, templateField.IsScanKeyField, templateField.IsProminentField,
						templateField.IsSearchableField, templateField.IsShownInEdit, templateField.IsReadOnly));
				}

				foreach (ProjectTemplateImageType templateImageType in projectTemplate.ProjectTemplateImageTypes)
				{
					context.ProjectImageTypes.InsertOnSubmit(new ProjectImageType
					{
						ProjectImageTypeDesc = templateImageType.ProjectTemplateImageTypeDesc,
						IsExclusive = templateImageType.IsExclusive,
						MaxUses = templateImageType.MaxUses
					});
				}

				foreach (ProjectTemplateOrganizationalUnitType unitType in projectTemplate.ProjectTemplateOrganizationalUnitTypes)
				{
					context.ProjectOrganizationalUnitTypes.InsertOnSubmit(new ProjectOrganizationalUnitType
					{
						ProjectOrganizationalUnitTypeID = unitType.ProjectTemplateOrganizationalUnitTypeID,
						ProjectOrganizationalUnitTypeDesc = unitType.ProjectTemplateOrganizationalUnitTypeDesc,
						ProjectOrganizationalUnitTypeParentID = unitType.ProjectTemplateOrganizationalUnitTypeParentID
					});
				}

				foreach (ProjectTemplateSubjectType subjectType in projectTemplate.ProjectTemplateSubjectTypes)
				{
					context.ProjectSubjectTypes.InsertOnSubmit(new ProjectSubjectType
					{
						ProjectSubjectTypeID = subjectType.ProjectTemplateSubjectTypeID,
						ProjectOrganizationalUnitTypeID = subjectType.ProjectTemplateOrganizationalUnitTypeID,
						ProjectSubjectTypeDesc = subjectType.ProjectTemplateSubjectTypeDesc
					});
				}

				foreach (ProjectTemplateEventTrigger templateTrigger in projectTemplate.ProjectTemplateEventTriggers)
				{
					context.ProjectEventTriggers.InsertOnSubmit(new ProjectEventTrigger
					{
						EventTriggerID = templateTrigger.EventTriggerID,
						EventTriggerTypeID = templateTrigger.EventTriggerTypeID,
						Active = templateTrigger.Active
					});
				}
			}

			if (!context.FlowProjectLocals.Any())
			{
				context.FlowProjectLocals.InsertOnSubmit(new FlowProjectLocal(this));
			}
			context.SubmitChangesLocal();

			CreateSubjectTableColumns();
			context.addMoreColumnsToSubjectFields();
			context.NeedPackageSummaryAndTicketCodeUpdated = false;

			if (this.FlowMasterDataContext != null)
			{
				this.FlowMasterDataContext.SubmitChanges();
			}
		}

		#endregion

		#region Subject table columns

		/// <summary>
		/// Gives the Subject table a column for each subject field it lacks.
		/// </summary>
		public void CreateSubjectTableColumns()
		{
			FlowProjectDataContext context = this.FlowProjectDataContext;
			foreach (ProjectSubjectField field in context.ProjectSubjectFields.ToList())
			{
				context.AddSubjectTableColumn(field);
			}
			context.UpdateAllSubjectData();
		}

		/// <summary>
		/// Drops the subject field columns from the Subject table, leaving the columns every
		/// subject row has. Meant for a project without subjects, before its fields change.
		/// </summary>
		public void ClearSubjectTableColumns()
		{
			FlowProjectDataContext context = this.FlowProjectDataContext;
			HashSet<string> fixedColumns = new HashSet<string>(
				context.Mapping.GetTable(typeof(Subject)).RowType.PersistentDataMembers.Select(m => m.MappedName),
				StringComparer.OrdinalIgnoreCase);

			foreach (ProjectSubjectField field in context.ProjectSubjectFields.ToList())
			{
				if (!fixedColumns.Contains(field.ProjectSubjectFieldDesc))
				{
					context.DropSubjectTableColumn(field);
				}
			}
			context.UpdateAllSubjectData();
		}

		#endregion

		#region Export

		/// <summary>
		/// Makes the project database self-contained before it leaves this machine (export,
		/// network save, reports on the file): saves pending changes and rewrites the control
		/// tables with the project's master record, its organization and studio, its photographer
		/// and its catalog with packages and options.
		/// </summary>
		public void PrepareForExport()
		{
			FlowProjectDataContext context = this.FlowProjectDataContext;
			context.SubmitChangesLocal();

			context.Control_FlowProjects.DeleteAllOnSubmit(context.Control_FlowProjects);
			context.Control_Organizations.DeleteAllOnSubmit(context.Control_Organizations);
			context.Control_Users.DeleteAllOnSubmit(context.Control_Users);
			context.Control_FlowCatalogs.DeleteAllOnSubmit(context.Control_FlowCatalogs);
			context.Control_FlowCatalogOptions.DeleteAllOnSubmit(context.Control_FlowCatalogOptions);
			context.Control_ProductPackages.DeleteAllOnSubmit(context.Control_ProductPackages);
			context.Control_ProductPackageCompositions.DeleteAllOnSubmit(context.Control_ProductPackageCompositions);
			context.SubmitChangesLocal();

			context.Control_FlowProjects.InsertOnSubmit(ToControlRecord());

			foreach (Organization organization in new[] { this.Organization, this.Studio }.Where(o => o != null).Distinct())
			{
				Control_Organization controlOrganization = organization;
				controlOrganization.OrganizationID = organization.OrganizationID;
				context.Control_Organizations.InsertOnSubmit(controlOrganization);
			}

			User photographer = this.Photographer;
			if (photographer != null)
			{
				Control_User controlUser = photographer;
				controlUser.UserID = photographer.UserID;
				context.Control_Users.InsertOnSubmit(controlUser);
			}

			FlowCatalog catalog = this.FlowCatalog;
			if (catalog != null && catalog.FlowCatalogGuid != null && catalog.NordaTiaCatalog != null)
			{
				context.Control_FlowCatalogs.InsertOnSubmit(new Control_FlowCatalog(this));
			}

			FlowProjectLocal record = context.ProjectRecord;
			record.OrganizationID = this.OrganizationID;
			record.OrganizationName = this.OrganizationName;
			record.OrganizationGuid = this.OrganizationGuid;
			record.OwnerUserID = this.OwnerUserID;

			context.SubmitChangesLocal();
		}

		#endregion

		#region Merge

		/// <summary>
		/// Takes a subject of another copy of this project (matched by its guid) into this one:
		/// a new subject is added; an existing one takes the other copy's field values when those
		/// are newer (or always, with forceImageMerge), or only fills its blank fields with
		/// forceBlankUpdating. Images are matched by guid the same way, missing image files are
		/// copied from the other copy's Image folder, and orders are merged.
		/// </summary>
		public void MergeSubject(Subject incoming, string mergeTempDirPath, bool forceImageMerge, bool forceBlankUpdating)
		{
			FlowProjectDataContext context = this.FlowProjectDataContext;
			Subject root = (context.SubjectList != null)
				? context.SubjectList.FirstOrDefault(s => s.SubjectGuid == incoming.SubjectGuid)
				: context.Subjects.FirstOrDefault(s => s.SubjectGuid == incoming.SubjectGuid);

			if (root == null)
			{
				root = incoming.Clone(this);
				root.Save(false);
			}
			else
			{
				bool incomingIsNewer = incoming.DateModified.HasValue && (!root.DateModified.HasValue || incoming.DateModified > root.DateModified);
				foreach (SubjectDatum datum in incoming.SubjectData)
				{
					SubjectDatum rootDatum = root.SubjectData[datum.Field];
					if (rootDatum == null || Object.Equals(rootDatum.ComparisonValue, datum.ComparisonValue))
					{
						continue;
					}
					bool rootIsBlank = rootDatum.ComparisonValue == null || rootDatum.ComparisonValue.ToString().Length == 0;
					if (incomingIsNewer || forceImageMerge || (forceBlankUpdating && rootIsBlank && datum.ComparisonValue != null))
					{
						rootDatum.Value = datum.Value;
						root.IsDirty = true;
					}
				}
				if (incomingIsNewer)
				{
					root.DateModified = incoming.DateModified;
				}
				if (root.IsDirty)
				{
					root.Save(false);
				}
			}

			foreach (SubjectImage incomingImage in incoming.SubjectImages.ToList())
			{
				CopyMergedImageFile(incomingImage.ImageFileName, mergeTempDirPath);

				SubjectImage rootImage = context.SubjectImages.FirstOrDefault(i => i.SubjectImageGuid == incomingImage.SubjectImageGuid);
				if (rootImage == null)
				{
					rootImage = incomingImage.Clone();
					rootImage.FlowProjectGuid = this.FlowProjectGuid;
					rootImage.SubjectID = root.SubjectID;
					// Queued before the primary flag is set: setting it saves the context.
					context.SubjectImages.InsertOnSubmit(rootImage);
					rootImage.Subject = root;
					rootImage.IsPrimary = incomingImage.IsPrimary;
					context.SubmitChanges();

					foreach (SubjectImageType incomingType in incomingImage.SubjectImageTypes.Where(t => t.ProjectImageType != null))
					{
						ProjectImageType rootType = context.ProjectImageTypes.FirstOrDefault(t => t.ProjectImageTypeDesc == incomingType.ProjectImageType.ProjectImageTypeDesc);
						if (rootType != null)
						{
							context.SubjectImageTypes.InsertOnSubmit(new SubjectImageType
							{
								SubjectImageID = rootImage.SubjectImageID,
								ProjectImageTypeID = rootType.ProjectImageTypeID,
								IsAssigned = incomingType.IsAssigned
							});
						}
					}
				}
				else
				{
					rootImage.MergeImageData(incomingImage, forceImageMerge, forceBlankUpdating);
				}
			}
			context.SubmitChanges();
			root.RefreshImageList();

			if (root.SubjectOrder != null)
			{
				root.MergeOrder(incoming, this.FlowCatalog);
			}
			context.SubmitChanges();
		}

		/// <summary>
		/// Takes a group photo of another copy of this project, matched by guid; an existing one
		/// takes the other copy's crop and description when the other copy assigned it later.
		/// </summary>
		public void MergeGroupImages(GroupImage incoming, string mergeTempDirPath)
		{
			FlowProjectDataContext context = this.FlowProjectDataContext;
			CopyMergedImageFile(incoming.ImageFileName, mergeTempDirPath);

			GroupImage root = context.GroupImages.FirstOrDefault(g => g.GroupImageGuid == incoming.GroupImageGuid);
			if (root == null)
			{
				root = incoming.Clone();
				root.FlowProjectGuid = this.FlowProjectGuid;
				root.Initialize(context);
				context.GroupImages.InsertOnSubmit(root);
			}
			else if (incoming.DateAssigned.HasValue && (!root.DateAssigned.HasValue || incoming.DateAssigned > root.DateAssigned))
			{
				root.CropT = incoming.CropT;
				root.CropL = incoming.CropL;
				root.CropW = incoming.CropW;
				root.CropH = incoming.CropH;
				root.Orientation = incoming.Orientation;
				root.GroupImageDesc = incoming.GroupImageDesc;
				root.SelectedFlag = incoming.SelectedFlag;
				root.AssignedTo = incoming.AssignedTo;
				root.DateAssigned = incoming.DateAssigned;
			}
			context.SubmitChanges();
		}

		/// <summary>
		/// Takes a group's link to a group photo from another copy of this project.
		/// </summary>
		public void MergeGroupGroupImages(GroupGroupImage incoming, string mergeTempDirPath)
		{
			FlowProjectDataContext context = this.FlowProjectDataContext;
			if (!context.GroupGroupImages.Any(g => g.GroupGuid == incoming.GroupGuid && g.GroupImageGuid == incoming.GroupImageGuid))
			{
				GroupGroupImage root = incoming.Clone();
				root.Initialize(context);
				context.GroupGroupImages.InsertOnSubmit(root);
				context.SubmitChanges();
			}
		}

		/// <summary>
		/// Copies an image file of the merged copy into this project's Image folder, unless a file
		/// of that name is there already.
		/// </summary>
		private void CopyMergedImageFile(string imageFileName, string mergeTempDirPath)
		{
			if (String.IsNullOrEmpty(imageFileName) || String.IsNullOrEmpty(mergeTempDirPath))
			{
				return;
			}
			string source = Path.Combine(mergeTempDirPath, "Image", imageFileName);
			string destination = Path.Combine(this.ImageDirPath, imageFileName);
			if (File.Exists(source) && !File.Exists(destination))
			{
				Directory.CreateDirectory(this.ImageDirPath);
				File.Copy(source, destination);
			}
		}

		#endregion
	}
}
