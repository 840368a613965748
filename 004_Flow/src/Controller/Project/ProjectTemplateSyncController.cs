/*
 * Adds project templates from the XML documents in an UpdateCheckStore to the master data context.
 * The children of each document's root are read in order. A ProjectTemplate node fills a new
 * template and submits it, and sibling nodes for event triggers, image types, organizational unit
 * types, subject fields and subject types link records to that same template object and submit
 * again. Image types and subject fields are also added to the global lists when no entry with the
 * same description exists. Progress is updated for each document and closed with Complete.
 */
using System;
using System.Xml;
using Flow.Lib;
using Flow.Lib.UpdateCheckSync;
using Flow.Schema.LinqModel.DataContext;
using System.Linq;
using System.Data.Linq;
using Flow.Lib.Helpers;
using StructureMap;
using System.Globalization;

namespace Flow.Controller.Project
{
    class ProjectTemplateSyncController
    {
        /// <summary>
        /// Each XmlDocument yields one ProjectTemplate object. Changes are submitted after each
        /// table node, so later nodes can use the template's generated ID.
        /// </summary>
        public static void ProcessProjectTemplate(UpdateCheckStore returnStore, NotificationProgressInfo notificationProgressInfo, FlowMasterDataContext flowMasterDataContext)
        {
            // Replaces whatever progress sink the passed info had with the one resolved from
            // ObjectFactory.
            notificationProgressInfo.NotificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            notificationProgressInfo.Message = "Adding New Project Template...";
            notificationProgressInfo.Progress = 0;
            notificationProgressInfo.Update();

            int i = 0;

            foreach (XmlDocument xmlDocument in returnStore.xmlFiles)
            {
                i++;
                int currentPTID = 0;

                // Progress is the share of documents started, floored by integer division: with 4
                // documents the first gives 1*100/4 = 25 and the last gives 100, and 1 of 3 gives
                // 33. An empty list never enters the loop, so no division by zero happens.
                notificationProgressInfo.Progress = (i * 100) / returnStore.xmlFiles.Count;
                notificationProgressInfo.Update("Adding New Project Template...");

                // Child nodes link to this object, but it is added to ProjectTemplateList only
                // when a ProjectTemplate node is seen.
                ProjectTemplate pt = new ProjectTemplate(flowMasterDataContext);

                XmlElement root = xmlDocument.DocumentElement;

                // The if blocks below are independent, so each node matches at most one name, and
                // nodes with other names are ignored.
                foreach (XmlNode tableNode in root.ChildNodes)
                {
                    if (tableNode.Name.Equals("ProjectTemplate"))
                    {
                        // A field is set only when its element has non-empty text, otherwise it
                        // keeps its default. Malformed text, such as letters for an ID, makes
                        // Convert throw, and that ends the whole sync.
                        foreach (XmlNode node in tableNode.ChildNodes)
                        {
                            if (node.Name.Equals("OrganizationTypeID") && node.InnerText.Length > 0)
                            { pt.OrganizationTypeID = Convert.ToInt32(node.InnerText); }

                            if (node.Name.Equals("ProjectTemplateDesc") && node.InnerText.Length > 0)
                            { pt.ProjectTemplateDesc = node.InnerText.ToString(); }

                            if (node.Name.Equals("FlowCatalogID") && node.InnerText.Length > 0)
                            { pt.FlowCatalogID = Convert.ToInt32(node.InnerText); }

                            if (node.Name.Equals("ImageFormatTypeID") && node.InnerText.Length > 0)
                            { pt.ImageFormatTypeID = Convert.ToInt32(node.InnerText); }

                            if (node.Name.Equals("ImageFormatSeparatorChar") && node.InnerText.Length > 0)
                            { pt.ImageFormatSeparatorChar = node.InnerText; }

                            if (node.Name.Equals("ImageFormatField1") && node.InnerText.Length > 0)
                            { pt.ImageFormatField1 = node.InnerText; }

                            if (node.Name.Equals("ImageFormatField2") && node.InnerText.Length > 0)
                            { pt.ImageFormatField2 = node.InnerText; }

                            if (node.Name.Equals("ImageFormatField3") && node.InnerText.Length > 0)
                            { pt.ImageFormatField3 = node.InnerText; }

                            if (node.Name.Equals("SubjectLastNameIsSearchable") && node.InnerText.Length > 0)
                            { pt.SubjectLastNameIsSearchable = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("SubjectFirstNameIsSearchable") && node.InnerText.Length > 0)
                            { pt.SubjectFirstNameIsSearchable = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("BarcodeScanInitSequence") && node.InnerText.Length > 0)
                            { pt.BarcodeScanInitSequence = node.InnerText; }

                            if (node.Name.Equals("BarcodeScanTermSequence") && node.InnerText.Length > 0)
                            { pt.BarcodeScanTermSequence = node.InnerText; }

                            // ParseExact with "G" and en-US accepts only that culture's short date
                            // followed by its long time, and rejects any other layout.
                            if (node.Name.Equals("DateCreated") && node.InnerText.Length > 0)
                            { pt.DateCreated = DateTime.ParseExact(node.InnerText, "G", new CultureInfo("en-US", false)); }

                            if (node.Name.Equals("DateModified") && node.InnerText.Length > 0)
                            { pt.DateModified = DateTime.ParseExact(node.InnerText, "G", new CultureInfo("en-US", false)); }

                            if (node.Name.Equals("ProjectTemplateGuid") && node.InnerText.Length > 0)
                            { pt.ProjectTemplateGuid = new Guid(node.InnerText); }

                            if (node.Name.Equals("ShortDescription") && node.InnerText.Length > 0)
                            { pt.ShortDescription = node.InnerText; }

                            if (node.Name.Equals("MaxImagesWithNoType") && node.InnerText.Length > 0)
                            { pt.MaxImagesWithNoType = Convert.ToInt32(node.InnerText); }
                        }

                        notificationProgressInfo.Update("Adding New Project Template: " + pt.ProjectTemplateDesc + "...");

                        // SubmitChanges saves the template and assigns its database ID, which is
                        // read into currentPTID just after.
                        flowMasterDataContext.ProjectTemplateList.Add(pt);
                        flowMasterDataContext.SubmitChanges();

                        // currentPTID is reset to 0 for each document, so nodes that come before
                        // the ProjectTemplate node see 0.
                        currentPTID = pt.ProjectTemplateID;
                    }

                    // Updates the trigger row that matches this template and EventTriggerID, or
                    // creates a new one. The EventTriggerID, EventTriggerTypeID and Active
                    // elements must be present, because a missing one makes the indexer return
                    // null and the InnerText call throw.
                    if (tableNode.Name.Equals("ProjectTemplateEventTrigger"))
                    {
                        var isInsert = false;
                        // The lookup uses currentPTID while the assignments below use
                        // pt.ProjectTemplateID, and the two agree once the ProjectTemplate node
                        // has been processed.
                        var newProjectTemplateEventTriggers = flowMasterDataContext.ProjectTemplateEventTriggers.FirstOrDefault(t => t.EventTriggerID == Convert.ToInt32(tableNode["EventTriggerID"].InnerText) && t.ProjectTemplateID == currentPTID);
                        if (newProjectTemplateEventTriggers == null)
                        {
                            newProjectTemplateEventTriggers = new ProjectTemplateEventTrigger();
                            isInsert = true;
                        }

                        newProjectTemplateEventTriggers.ProjectTemplate = pt;
                        newProjectTemplateEventTriggers.ProjectTemplateID = pt.ProjectTemplateID;
                        newProjectTemplateEventTriggers.EventTriggerID = Convert.ToInt32(tableNode["EventTriggerID"].InnerText);
                        newProjectTemplateEventTriggers.EventTriggerTypeID = Convert.ToInt32(tableNode["EventTriggerTypeID"].InnerText);
                        // Active stays false unless the text is "true" or "false" in any letter
                        // case, so a value such as "1" leaves it false.
                        newProjectTemplateEventTriggers.Active = false;

                        if(tableNode["Active"].InnerText.Length > 0)
                        {
                            if (tableNode["Active"].InnerText.ToLower() == "false" || tableNode["Active"].InnerText.ToLower() == "true")
                            {
                                newProjectTemplateEventTriggers.Active = Convert.ToBoolean(tableNode["Active"].InnerText);
                            }
                        }

                        // A found row is already tracked by the context, so only a new one needs
                        // InsertOnSubmit, and the submit below saves either case.
                        if (isInsert)
                        {
                            flowMasterDataContext.ProjectTemplateEventTriggers.InsertOnSubmit(newProjectTemplateEventTriggers);
                        }

                        flowMasterDataContext.SubmitChanges();

                    }

                    // Builds the template's image type from the node, then adds a global ImageType
                    // with the same description and IsExclusive when none exists yet.
                    if (tableNode.Name.Equals("ProjectTemplateImageType"))
                    {
                        ProjectTemplateImageType pti = new ProjectTemplateImageType();

                        pti.ProjectTemplate = pt;
                        pti.ProjectTemplateID = pt.ProjectTemplateID;

                        foreach (XmlNode node in tableNode.ChildNodes)
                        {

                            if (node.Name.Equals("ProjectTemplateImageTypeDesc") && node.InnerText.Length > 0)
                            { pti.ProjectTemplateImageTypeDesc = node.InnerText; }

                            if (node.Name.Equals("IsExclusive") && node.InnerText.Length > 0)
                            { pti.IsExclusive = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("MaxUses") && node.InnerText.Length > 0)
                            { pti.MaxUses = Convert.ToInt32(node.InnerText); }
                        }

                        // If the description element was empty or absent, the description is null,
                        // and it then matches only an ImageType whose description is also null.
                        if (!ImageTypeExists(pti.ProjectTemplateImageTypeDesc, flowMasterDataContext))
                        {
                            ImageType it = new ImageType();

                            it.ImageTypeDesc = pti.ProjectTemplateImageTypeDesc;
                            it.IsExclusive = pti.IsExclusive;

                            flowMasterDataContext.ImageTypeList.Add(it);
                        }

                        // pti is not added to any list here; it is linked only through its
                        // ProjectTemplate reference before this submit.
                        flowMasterDataContext.SubmitChanges();
                    }

                    // The parent ID is stored exactly as the XML gives it, and is not mapped to
                    // IDs created during this sync.
                    if (tableNode.Name.Equals("ProjectTemplateOrganizationalUnitType"))
                    {
                        ProjectTemplateOrganizationalUnitType potut = new ProjectTemplateOrganizationalUnitType();

                        potut.ProjectTemplate = pt;
                        potut.ProjectTemplateID = pt.ProjectTemplateID;

                        foreach (XmlNode node in tableNode.ChildNodes)
                        {

                            if (node.Name.Equals("ProjectTemplateOrganizationalUnitTypeDesc") && node.InnerText.Length > 0)
                            { potut.ProjectTemplateOrganizationalUnitTypeDesc = node.InnerText; }

                            if (node.Name.Equals("ProjectTemplateOrganizationalUnitTypeParentID") && node.InnerText.Length > 0)
                            { potut.ProjectTemplateOrganizationalUnitTypeParentID = Convert.ToInt32(node.InnerText); }
                        }

                        flowMasterDataContext.SubmitChanges();
                    }

                    // Builds the template's subject field from the node, saves it, and then
                    // mirrors it into the global SubjectField list when no field has that
                    // description.
                    if (tableNode.Name.Equals("ProjectTemplateSubjectField"))
                    {
                        ProjectTemplateSubjectField ptsf = new ProjectTemplateSubjectField();

                        ptsf.ProjectTemplate = pt;
                        ptsf.ProjectTemplateID = pt.ProjectTemplateID;

                        foreach (XmlNode node in tableNode.ChildNodes)
                        {
                            if (node.Name.Equals("FieldDataTypeID") && node.InnerText.Length > 0)
                            { ptsf.FieldDataTypeID = Convert.ToInt32(node.InnerText); }

                            if (node.Name.Equals("FieldDataSize") && node.InnerText.Length > 0)
                            { ptsf.FieldDataSize = Convert.ToInt32(node.InnerText); }

                            if (node.Name.Equals("ProjectTemplateSubjectFieldDesc") && node.InnerText.Length > 0)
                            { ptsf.ProjectTemplateSubjectFieldDesc = node.InnerText; }

                            if (node.Name.Equals("ProjectTemplateSubjectFieldDisplayName") && node.InnerText.Length > 0)
                            { ptsf.ProjectTemplateSubjectFieldDisplayName = node.InnerText; }

                            if (node.Name.Equals("IsSystemField") && node.InnerText.Length > 0)
                            { ptsf.IsSystemField = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("IsKeyField") && node.InnerText.Length > 0)
                            { ptsf.IsKeyField = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("IsScanKeyField") && node.InnerText.Length > 0)
                            { ptsf.IsScanKeyField = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("IsRequiredField") && node.InnerText.Length > 0)
                            { ptsf.IsRequiredField = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("IsProminentField") && node.InnerText.Length > 0)
                            { ptsf.IsProminentField = Convert.ToBoolean(node.InnerText); }

                            if (node.Name.Equals("IsSearchableField") && node.InnerText.Length > 0)
                            { ptsf.IsSearchableField = Convert.ToBoolean(node.InnerText); }
                        }

                        flowMasterDataContext.SubmitChanges();

                        // The global field copies all ten values, including defaults for elements
                        // that were empty or absent.
                        if (!SubectFieldExists(ptsf.ProjectTemplateSubjectFieldDesc, flowMasterDataContext))
                        {
                            SubjectField subjectField = new SubjectField();

                            subjectField.SubjectFieldDesc = ptsf.ProjectTemplateSubjectFieldDesc;
                            subjectField.SubjectFieldDisplayName = ptsf.ProjectTemplateSubjectFieldDisplayName;
                            subjectField.FieldDataTypeID = ptsf.FieldDataTypeID;
                            subjectField.FieldDataSize = ptsf.FieldDataSize;
                            subjectField.IsSystemField = ptsf.IsSystemField;
                            subjectField.IsKeyField = ptsf.IsKeyField;
                            subjectField.IsScanKeyField = ptsf.IsScanKeyField;
                            subjectField.IsRequiredField = ptsf.IsRequiredField;
                            subjectField.IsProminentField = ptsf.IsProminentField;
                            subjectField.IsSearchableField = ptsf.IsSearchableField;

                            flowMasterDataContext.SubjectFieldList.Add(subjectField);

                            flowMasterDataContext.SubmitChanges();
                        }
                    }

                    // ProjectTemplateOrganizationalUnitTypeID is stored as the XML gives it, like
                    // the parent ID above.
                    if (tableNode.Name.Equals("ProjectTemplateSubjectType"))
                    {
                        ProjectTemplateSubjectType ptst = new ProjectTemplateSubjectType();

                        ptst.ProjectTemplate = pt;
                        ptst.ProjectTemplateID = pt.ProjectTemplateID;

                        foreach (XmlNode node in tableNode.ChildNodes)
                        {

                            if (node.Name.Equals("ProjectTemplateOrganizationalUnitTypeID") && node.InnerText.Length > 0)
                            { ptst.ProjectTemplateOrganizationalUnitTypeID = Convert.ToInt32(node.InnerText); }

                            if (node.Name.Equals("ProjectTemplateSubjectTypeDesc") && node.InnerText.Length > 0)
                            { ptst.ProjectTemplateSubjectTypeDesc = node.InnerText; }

                        }

                        flowMasterDataContext.SubmitChanges();
                    }
                }
            }

            // Reached only when every document was processed without an exception.
            notificationProgressInfo.Complete("Finished Syncing Project Templates");
        }

        /// <summary>
        /// Enumerates every SubjectField and compares descriptions with case-sensitive, ordinal
        /// string equality. It returns true at the first match and false when the table is empty.
        /// </summary>
        static bool SubectFieldExists(string ProjectTemplateSubjectFieldDesc, FlowMasterDataContext fmdc)
        {
            foreach (SubjectField fields in fmdc.SubjectFields)
            {
                if (fields.SubjectFieldDesc == ProjectTemplateSubjectFieldDesc)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan over ImageTypes: case-sensitive exact match on the description, true at the
        /// first hit, false when the table is empty.
        /// </summary>
        static bool ImageTypeExists(string ProjectTemplateImageTypeDesc, FlowMasterDataContext fmdc)
        {
            foreach (ImageType types in fmdc.ImageTypes)
            {
                if (types.ImageTypeDesc == ProjectTemplateImageTypeDesc)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
