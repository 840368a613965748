/*
 * Returns a fixed sample view model: 100 subjects, current index 10, two name fields, and four
 * image entries keyed "Primary", "Group", "Proof1" and "Proof2" that point at local file paths.
 * Nothing is read from a project or a database.
 */
namespace Flow.Designer.Model
{
    public class TestSubjectsDesignerViewModelRepository : ISubjectsDesignerViewModelRepository
    {
        public SubjectsDesignerViewModel GetViewModel()
        {
            // Each call builds a new instance with the same values.
            SubjectsDesignerViewModel ret = new SubjectsDesignerViewModel();
            ret.SubjectsCount = 100;
            ret.CurrentRecordNdx = 10;

            ret.CurrentRecordFields = new System.Collections.Generic.Dictionary<string, string>();
            ret.CurrentRecordFields["First Name"] = "Jamie";
            ret.CurrentRecordFields["Last Name"] = "Doe";

            ret.CurrentRecordImages = new System.Collections.Generic.Dictionary<string, string>();
            ret.CurrentRecordImages["Primary"] = @"C:\Users\Admin\Pictures\Sample Camera\DSCF1537.JPG";
            ret.CurrentRecordImages["Group"] = @"C:\Users\Admin\Pictures\Sample Camera\DSCF1495.JPG";
            ret.CurrentRecordImages["Proof1"] = @"C:\Users\Admin\Pictures\Sample Camera\DSCF1546.JPG";
            ret.CurrentRecordImages["Proof2"] = @"C:\Users\Admin\Pictures\Sample Camera\DSCF1547.JPG";

            return ret;
        }
    }
}
