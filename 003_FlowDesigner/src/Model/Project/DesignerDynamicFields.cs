/*
 * A flat map from field names to values for the organisation and the project. Build fills it on
 * the project's MainDispatcher: each organisation field is stored under an "Organization." prefix,
 * and fixed "Project." keys are added. A null project gives an empty map. GetFieldValue throws
 * ArgumentException for a name that is not in the map.
 */
using System;
using System.Collections.Generic;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Designer.Model.Project
{
    public class DesignerDynamicFields
    {
        /// <summary>
        /// Project Organization and Project fields
        /// Organization fields are preceded with "Organization."
        /// Project fields are preceded with "Project.": Name, EventName, DueDate, PhotographyDate, PayableTo, SalesTax
        /// </summary>
        public Dictionary<string, string> Fields { get; set; }

        public DesignerDynamicFields()
        {
            Fields = new Dictionary<string, string>();
        }

        public string GetFieldValue(string fieldname)
        {
            if (!Fields.ContainsKey(fieldname))
            {
                throw new System.ArgumentException("Subject does not contain field: " + fieldname);
            }
            return Fields[fieldname];
        }

        public static DesignerDynamicFields Build(FlowProject fp)
        {
            var ret = new DesignerDynamicFields();
            if(fp != null)
            {
                // Dispatcher.Invoke runs synchronously, so the map is filled before Build returns.
                fp.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    var o = fp.Organization;
                    var organizationFields = o.Fields;
                    foreach (var key in organizationFields.Keys)
                    {
                        // Indexer assignment overwrites a repeated key instead of throwing.
                        ret.Fields["Organization." + key] = organizationFields[key];
                    }

                    ret.Fields["Project.Name"] = fp.FlowProjectName;
                    ret.Fields["Project.EventName"] = fp.FlowProjectDesc;
                    // DueDate is added only when it has a value. The "D" format writes a long date
                    // in the current culture.
                    if(fp.DueDate.HasValue) ret.Fields["Project.DueDate"] = fp.DueDate.Value.ToString("D");
                    // PhotographyDate comes from the project's DateCreated.
                    ret.Fields["Project.PhotographyDate"] = fp.DateCreated.ToString("D");
                    ret.Fields["Project.PayableTo"] = fp.PayableTo;
                    ret.Fields["Project.SalesTax"] = fp.SalesTax;
                }));
            }
            return ret;
        }
    }
}
