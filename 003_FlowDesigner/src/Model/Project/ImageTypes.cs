/*
 * Maps image-type names to integer ids for dynamic image fields. Build always adds "Proof 1" to
 * "Proof 120" with ids 1 to 120 and two fixed entries, then adds the project's own image types
 * with an offset id. A name that is already present is skipped. GetFieldValue throws
 * ArgumentException for an unknown name.
 */
using System;
using System.Collections.Generic;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.Designer.Model.Project
{
    public class ImageTypes
    {
        /// <summary>
        /// Contains all valid project image types that LayoutDynamicField can fetch
        /// We only need Name->Id mapping
        /// </summary>
        public Dictionary<string, int> Fields { get; set; }
           
        public int GetFieldValue(string imageType)
        {
            if (!Fields.ContainsKey(imageType))
            {
                throw new System.ArgumentException("Image Types does not contain imageTypeId: " + imageType);
            }
            return Fields[imageType];
        }

        public static ImageTypes Build(FlowMasterDataContext db, FlowProject fp)
        {
            var ret = new ImageTypes();
            var d = new Dictionary<string, int>();

            int i = 0;
            // Post-increment: the test sees 0 to 119 and the body sees 1 to 120, so the keys run
            // from "Proof 1" to "Proof 120".
            while (i++ < 120)
            {
                d.Add("Proof " + i, i);
            }
            d.Add("Primary Image", 9999999);
            d.Add("Group Photo", 8888888);

            if (fp != null && fp.ProjectImageTypeList != null)
            {
                foreach (var item in fp.ProjectImageTypeList)
                {
                    if (!d.ContainsKey(item.ProjectImageTypeDesc))
                    {
                        // For example, project image type id 7 is stored as 5555557.
                        d.Add(item.ProjectImageTypeDesc, 5555550 + item.ProjectImageTypeID);
                    }
                }
            }
            ret.Fields = d;

            return ret;
        }
    }
}
