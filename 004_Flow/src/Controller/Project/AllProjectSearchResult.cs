/*
 * Holds one project search hit, pairing a person's name with their FlowProject, project name and
 * ticket code. Those identity values are fixed by the constructor, while the package, image,
 * background and shipping fields are filled in afterwards by callers.
 */
using System;
namespace Flow.Controller.Project
{
    public class AllProjectSearchResult
    {
        public String FirstName { get; private set; }
        public String LastName { get; private set; }
        public Flow.Schema.LinqModel.DataContext.FlowProject FlowProject { get; private set; }
        public String ProjectName { get; private set; }
        public String TicketCode { get; private set; }
        public String PackageString { get; set; }
        public String ImagePath { get; set; }
        public String Background { get; set; }

        public String ShippingFirstName { get; set; }
        public String ShippingLastName { get; set; }
        public String ShippingAddressLine1 { get; set; }
        public String ShippingAddressLine2 { get; set; }
        public String ShippingCity { get; set; }
        public String ShippingState { get; set; }
        public String ShippingZip { get; set; }

        /// <summary>
        /// Formats the name as "Last, First". A null part becomes empty text, so a LastName of "B"
        /// with a null FirstName gives "B, ".
        /// </summary>
        public String FullName
        {
            get
            {
                return LastName + ", " + FirstName;
            }
        }

        public AllProjectSearchResult(String first, String last, Flow.Schema.LinqModel.DataContext.FlowProject proj, String pName, String ticket)
        {
            FirstName = first;
            LastName = last;
            FlowProject = proj;
            ProjectName = pName;
            TicketCode = ticket;
        }
    }
}
