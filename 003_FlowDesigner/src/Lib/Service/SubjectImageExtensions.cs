using System.Collections.Generic;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Designer.Lib.Service
{
    public static class SubjectImageExtensions
    {
        /// <summary>
        /// The ids of the project image types assigned to the subject image.
        /// </summary>
        public static List<int> GetImageImageTypeList(this SubjectImage subjectImage)
        {
            return subjectImage.SubjectImageTypes
                .Where(t => t.IsAssigned)
                .Select(t => t.ProjectImageTypeID)
                .ToList();
        }
    }
}
