/*
 * Holds one on/off switch for each user action, from creating projects to editing layouts. The
 * constructor turns every switch on. PreferenceManager's stored XML, or a "Permissions" table
 * passed to its Load, can then turn single switches off.
 */
namespace Flow.Lib.Preferences
{
    /// <summary>
    /// What the users of this installation may do; everything is allowed until taken away.
    /// </summary>
    public class PermissionsPreferences
    {
        public PermissionsPreferences()
        {
            // Because every default is true, a permission that the stored preferences or
            // configuration data leave out stays granted. A new flag that is not set here starts
            // false.
            CanCreateNewProjects = true;
            CanImportMergeProjects = true;
            CanViewProjectTemplates = true;
            CanAddEditDeleteProjectTemplates = true;
            CanAssignImagesToSubjects = true;
            CanUnassignImagesFromSubjects = true;
            CanDeleteImages = true;
            CanFlagImageAs = true;
            CanCropImages = true;
            CanViewImageAdjustments = true;
            CanAddSubjects = true;
            CanDeleteSubjects = true;
            CanModifySubjectData = true;
            CanCreateEditLayouts = true;
        }

        public bool CanCreateNewProjects { get; set; }
        public bool CanImportMergeProjects { get; set; }
        public bool CanViewProjectTemplates { get; set; }
        public bool CanAddEditDeleteProjectTemplates { get; set; }
        public bool CanAssignImagesToSubjects { get; set; }
        public bool CanUnassignImagesFromSubjects { get; set; }
        public bool CanDeleteImages { get; set; }
        public bool CanFlagImageAs { get; set; }
        public bool CanCropImages { get; set; }
        public bool CanViewImageAdjustments { get; set; }
        public bool CanAddSubjects { get; set; }
        public bool CanDeleteSubjects { get; set; }
        public bool CanModifySubjectData { get; set; }
        public bool CanCreateEditLayouts { get; set; }
    }
}
