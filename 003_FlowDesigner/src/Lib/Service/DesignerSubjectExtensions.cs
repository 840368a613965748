using System;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Designer.Lib.Service
{
    public static class DesignerSubjectExtensions
    {
        /// <summary>
        /// The subject as the designer draws it: every subject field by its display name (an empty
        /// value as ""), "Ticket ID" (the ticket code), "SubjectGuid" (32 hex digits without
        /// dashes, as batch order file names use it) and the subject's images.
        /// </summary>
        public static Flow.Designer.Model.Project.Subject ToDesignerSubject(this Subject subject)
        {
            var designerSubject = new Flow.Designer.Model.Project.Subject();
            foreach (var datum in subject.SubjectData)
            {
                var value = datum.Value;
                designerSubject.Fields[datum.Field] = value == null || value == DBNull.Value ? "" : value.ToString();
            }
            if (!designerSubject.Fields.ContainsKey("Ticket ID"))
                designerSubject.Fields["Ticket ID"] = subject.TicketCode ?? "";
            designerSubject.Fields["SubjectGuid"] = subject.SubjectGuid.HasValue ? subject.SubjectGuid.Value.ToString("N") : "";
            designerSubject.SubjectImages = subject.SubjectImages.ToList();
            return designerSubject;
        }
    }
}
