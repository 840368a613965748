/*
 * Supplies a SubjectsDesignerViewModel through a single getter.
 */
namespace Flow.Designer.Model
{
       public interface ISubjectsDesignerViewModelRepository
    {
        SubjectsDesignerViewModel GetViewModel();
    }
}
