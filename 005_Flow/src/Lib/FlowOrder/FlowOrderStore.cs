/*
 * Plain record of one order's identity and counts, sent by FlowOrderPost as XML. The parameterless
 * constructor and public setters let the XML serializer build and fill it.
 */
using System;
using Flow.Lib.Activation;
using Flow.Lib.Web;

namespace Flow.Lib.FlowOrder
{
    public class FlowOrderStore
    {
        public Int32 OrderID { get; set; }
        public DateTime OrderDate { get; set; }
        public String ActivationKey { get; set; }
        public String ProjectName { get; set; }
        public String ComputerName { get; set; }
        public String StudioName { get; set; }
        public string FlowVersion { get; set; }

        public Boolean IsImageMatchExport { get; set; }

        public Int32 SubjectCount { get; set; }
        public Int32 ImageCount { get; set; }
        public Int32 PackageCount { get; set; }

        public FlowOrderStore() { }

    }
}
