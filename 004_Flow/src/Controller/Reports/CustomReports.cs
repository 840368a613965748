/*
 * Builds the project's order and catalog reports: CSV line lists for package and per-subject order
 * summaries, an XML billing document, C1 print documents for the lab billing and catalog sheets,
 * and C1Report objects bound either to in-memory tables or to a project or master connection. The
 * two billing builders keep the same tally: a dictionary keyed by product group label, then by
 * product label, whose list holds a unit count at index 0, the SKU at 1 and the price at 2, and
 * the XML builder adds the ResourceURL at 3. GetBillingReport derives any null inputs from the
 * order ID and returns its tally through an out parameter. GetXMLBillingReport instead uses the
 * packages, images, ship-to organization and order form XML exactly as the caller supplies them.
 * CreateImageMatchDataFile writes the project's export rows straight to a quoted CSV file.
 */
using C1.C1Preview;
using C1.C1Report;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Color = System.Windows.Media.Color;

namespace Flow.Controller.Reports
{
    /// <summary>
    /// Stateless static report builders; the logger is the only field, and each method works only
    /// from its arguments and the project objects reached through them.
    /// </summary>
    public class CustomReports
    {
        /// <summary>
        /// Used by GetCustomReport to trace which connection string and record source a loaded
        /// layout ends up with.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Produces a header line, one CSV line per catalog package, and a totals line. A package's
        /// cost is the sum of its compositions' ExpandedPrice values and its price is the package's
        /// own Price. Quantity is summed over every order package in the project data context whose
        /// ProductPackageGuid matches, so a package with no orders still gets a line with a
        /// quantity of 0.
        /// </summary>
        public static List<string> GetRipPackageReport(FlowProject flowProject)
        {
            List<string> strRet = new List<string>();

            // Six columns, matching both the per-package lines and the totals line.
            strRet.Add("Package,Cost,Price,Qty,Total Cost,Total Price");

            decimal totalCost = 0;
            decimal totalPrice = 0;


            foreach (ProductPackage package in flowProject.FlowCatalog.ProductPackageList)
            {
                // Example: compositions with ExpandedPrice 2.00 and 1.50 give a unit cost of 3.50.
                decimal expandedCost = 0;
                foreach (ProductPackageComposition ppc in package.ProductPackageCompositions)
                {
                    expandedCost += ppc.ExpandedPrice;
                }

                decimal expandedPrice = package.Price;

                int qty = 0;
                // Reads the whole OrderPackages table. GetRipSubjectReport reads
                // FilteredOrderPackages instead.
                foreach (OrderPackage p in flowProject.FlowProjectDataContext.OrderPackages.Where(op => op.ProductPackageGuid == package.ProductPackageGuid))
                {
                    qty += p.Qty;
                }

                // Example: unit cost 3.50, price 10.00 and qty 4 add 14.00 to totalCost and 40.00
                // to totalPrice, the same products printed on this package's line.
                totalCost += qty * expandedCost;
                totalPrice += qty * expandedPrice;

                // ToString("C2") follows the current culture and can produce commas, as in
                // $1,234.00, so the currency values and the description go through CsvField to
                // stay inside one field each.
                strRet.Add(CsvField(package.ProductPackageDesc) + "," + CsvField(expandedCost.ToString("C2")) + "," + CsvField(expandedPrice.ToString("C2")) + "," + qty.ToString() + "," + CsvField((qty * expandedCost).ToString("C2")) + "," + CsvField((qty * expandedPrice).ToString("C2")));

            }

            // Keeps six fields so the two totals line up under Total Cost and Total Price. The
            // string itself starts and ends with a newline character, so it carries its own
            // blank-line spacing.
            strRet.Add("\nTOTAL:, , , ," + CsvField(totalCost.ToString("C2")) + "," + CsvField(totalPrice.ToString("C2")) + "\n");

            return strRet;
        }

        /// <summary>
        /// Wraps a value in double quotes and doubles any quote inside it, so commas and quotes
        /// stay within one CSV field. Null becomes an empty quoted field. Example: 5" Print becomes
        /// "5"" Print".
        /// </summary>
        private static string CsvField(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }


        /// <summary>
        /// Builds one CSV line per filtered order package, giving the subject's name, ticket code,
        /// class fields, two caller-chosen fields, the order source, the package and its pricing.
        /// Rows are sorted by SortField1, then by SortField2 (used only when SortField1 is set),
        /// then by last name and first name. An empty sort field, or "[None]", turns that sort off.
        /// </summary>
        public static List<string> GetRipSubjectReport(FlowProject flowProject, string SortField1, string SortField2)
        {
            List<string> strRet = new List<string>();

            // The two sort field names go into the header exactly as passed. When a sort field is
            // "[None]", its column is still present and its values stay blank.
            strRet.Add("First Name, Last Name, Ticket Code, Teacher, Grade, " + SortField1 + ", " + SortField2 + ", Source, Package, Qty, Price, Total");

            var orderPackages = flowProject.FlowProjectDataContext.FilteredOrderPackages.OrderBy(s => true); //so we can do the 'then by' syntax

            if (!string.IsNullOrEmpty(SortField1) && SortField1 != "[None]")
            {
                // Sorts on each field's ComparisonValue rather than on its displayed Value.
                orderPackages = orderPackages.ThenBy(s => s.SubjectOrder.Subject.SubjectData[SortField1].ComparisonValue);
                if (!string.IsNullOrEmpty(SortField2) && SortField2 != "[None]")
                {
                    orderPackages = orderPackages.ThenBy(s => s.SubjectOrder.Subject.SubjectData[SortField2].ComparisonValue);
                }
            }

            // This runs in every case, so last name and then first name always break ties among
            // rows with equal sort values.
            orderPackages = orderPackages.ThenBy(s => s.SubjectOrder.Subject.SubjectData["Last Name"].ComparisonValue).ThenBy(s => s.SubjectOrder.Subject.SubjectData["First Name"].ComparisonValue);

            foreach (OrderPackage p in orderPackages)
            {
                Subject subject = p.SubjectOrder.Subject;

                // Last and first name are read directly, without the defined-field check that the
                // optional fields below go through.
                string lastName = subject.SubjectData["Last Name"].Value.ToString();
                string firstName = subject.SubjectData["First Name"].Value.ToString();
                string ticketCode = subject.TicketCode;

                // Coach and team have no columns of their own. They are joined onto the teacher
                // and grade text when the row is written.
                string teacher = "";
                string grade = "";
                string coach = "";
                string team = "";
                string sortValue1 = "";
                string sortValue2 = "";

                // An optional field is read only when the project defines a subject field with
                // that exact description and the subject's value is non-null. Otherwise its column
                // stays empty.
                if (flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Teacher") && subject.SubjectData["Teacher"].Value != null)
                {
                    teacher = subject.SubjectData["Teacher"].Value.ToString();
                }
                if (flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Grade") && subject.SubjectData["Grade"].Value != null)
                {
                    grade = subject.SubjectData["Grade"].Value.ToString();
                }
                if (flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Coach") && subject.SubjectData["Coach"].Value != null)
                {
                    coach = subject.SubjectData["Coach"].Value.ToString();
                }
                if (flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Team") && subject.SubjectData["Team"].Value != null)
                {
                    team = subject.SubjectData["Team"].Value.ToString();
                }

                // SortField1 is compared with the project's field descriptions after removing
                // spaces from both sides, so "Home Room" matches a field described as "HomeRoom".
                // SortField2 below is compared exactly.
                if (flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc.Replace(" ", "") == SortField1.Replace(" ", "")) && subject.SubjectData[SortField1].Value != null)
                {
                    sortValue1 = subject.SubjectData[SortField1].Value.ToString();
                }

                if (flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == SortField2) && subject.SubjectData[SortField2].Value != null)
                {
                    sortValue2 = subject.SubjectData[SortField2].Value.ToString();
                }


                string packageName = p.ProductPackageDesc;
                int qty = p.Qty;
                decimal price = p.ExpandedPrice;
                // Example: ExpandedPrice 12.50 and Qty 2 give a total of 25.00.
                decimal total = price * qty;
                // A package not flagged IsOnlineOrder is reported as Manual.
                string orderType = "Manual";
                if (p.IsOnlineOrder)
                {
                    orderType = "Online";
                }

                // The fourth field carries teacher and coach joined together, and the fifth
                // carries grade and team joined together. The package name and the two currency
                // values pass through CsvField.
                strRet.Add(firstName + "," + lastName + "," + ticketCode + "," + teacher + coach + "," + grade + team + "," + sortValue1 + "," + sortValue2 + "," + orderType + "," + CsvField(packageName) + "," + qty + "," + CsvField(price.ToString("C2")) + "," + CsvField(total.ToString("C2")));

            }

            return strRet;
        }

        /// <summary>
        /// Builds the XML billing document in two passes. The first pass tallies product units and
        /// image options into the group/product dictionary. The second writes an OrderReport root
        /// with an OrderHeader (studio, IDs, tokens, notes, order form, source, contact, billing,
        /// shipping and grand total) and a ProductCategories section listing each product's SKU,
        /// ResourceURL, cost, quantity and line total. CurrentOrderPackages must contain at least
        /// one package, and shipOrg must be non-null because its fields are read directly.
        /// </summary>
        public static XmlDocument GetXMLBillingReport(FlowProject flowProject, string orderID, List<OrderPackage> CurrentOrderPackages, List<SubjectImagePlus> OrderSubjectImages, Organization shipOrg, XmlElement OrderFormXML, XmlElement OrderOptionsXML)
        {
            // Keyed by group label, then by product label. Each list holds [0] the unit count as a
            // boxed int, [1] the SKU or "", [2] the price and [3] the ResourceURL or "". The
            // writing pass reads these positions by index.
            Dictionary<string, Dictionary<string, List<object>>> AllUnitCatagories = new Dictionary<string, Dictionary<string, List<object>>>();
            List<NordaTiaProduct> allIQProducts = new List<NordaTiaProduct>();

            // Header lists collect one value per qualifying package, duplicates included. For
            // example, two packages from the same web order list that order's ID twice.
            List<string> IQOrderIdList = new List<string>();
            List<string> IdList = new List<string>();
            List<string> tokenList = new List<string>();
            List<string> noteList = new List<string>();

            foreach (OrderPackage p in CurrentOrderPackages)
            {
                // A package whose subject order is marked for deletion adds nothing to the ID
                // lists, the notes or the tally.
                if (!p.SubjectOrder.IsMarkedForDeletion)
                {
                    // Only positive IDs are listed; null and 0 are both skipped.
                    if (p.IQOrderID != null)
                    {
                        if ((p.IQOrderID ?? 0) > 0)
                        {
                            IQOrderIdList.Add((p.IQOrderID ?? 0).ToString());
                        }
                    }

                    if (p.WebOrderID != null)
                    {
                        if ((p.WebOrderID ?? 0) > 0)
                        {
                            IdList.Add((p.WebOrderID ?? 0).ToString());
                        }
                    }

                    if (p.WebOrderAuthorizationToken != null && !string.IsNullOrEmpty(p.WebOrderAuthorizationToken))
                    {
                        tokenList.Add(p.WebOrderAuthorizationToken);
                    }

                    if (!string.IsNullOrEmpty(p.Notes))
                    {
                        noteList.Add(p.Notes);
                    }


                    // Each product unit is counted once per package copy, so the counter rises Qty
                    // times Quantity. Example: a package with Qty 2 holding a product with
                    // Quantity 3 adds 6 units. A null Quantity counts as 0.
                    foreach (OrderProduct prod in p.OrderProducts)
                    {
                        for (int i = 0; i < p.Qty; i++)
                        {
                            for (int j = 0; j < (prod.Quantity ?? 0); j++)
                            {
                                NordaTiaProduct iqProduct = flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.PrimaryKey == prod.NordaTiaProductPk);

                                // The unit is counted against the master catalog product whose
                                // ResourceURL matches the order product. When nothing matches, the
                                // unit is skipped.
                                iqProduct = flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.ResourceURL == prod.ResourceURL);

                                if (iqProduct != null)
                                {
                                    allIQProducts.Add(iqProduct);

                                    // Group and product entries are created the first time they
                                    // are seen, so the increment below always finds a list to
                                    // update.
                                    if (!AllUnitCatagories.ContainsKey(iqProduct.NordaTiaProductGroup.Label))
                                    {
                                        AllUnitCatagories.Add(iqProduct.NordaTiaProductGroup.Label, new Dictionary<string, List<object>>());
                                    }

                                    if (!AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label].ContainsKey(iqProduct.Label))
                                    {
                                        AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label].Add(iqProduct.Label, new List<object>());
                                        // The count starts at 0 and is raised by the increment
                                        // that follows, so a new entry holds 1 after its first
                                        // unit.
                                        AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(0);

                                        if (string.IsNullOrEmpty(iqProduct.SKU))
                                        {
                                            AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add("");
                                        }
                                        else
                                        {
                                            AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(iqProduct.SKU);
                                        }

                                        AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(iqProduct.Price);
                                        if (string.IsNullOrEmpty(iqProduct.ResourceURL))
                                        {
                                            AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add("");
                                        }
                                        else
                                        {
                                            AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(iqProduct.ResourceURL);
                                        }
                                    }

                                    // The count is stored as a boxed int, so it is unboxed with a
                                    // cast, raised by one and written back into slot 0.
                                    AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label][0] = (int)AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label][0] + 1;
                                }
                            }
                        }
                    }
                }
            }

            // An image option is counted once for each subject image it is attached to, regardless
            // of package quantities. It is counted only when a catalog option shares its
            // ResourceURL, and the first such option supplies the group, label, SKU and price.
            foreach (SubjectImagePlus sip in OrderSubjectImages)
            {
                foreach (OrderImageOption oio in sip.SubjectImage.OrderImageOptions)
                {
                    if (flowProject.FlowMasterDataContext.NordaTiaCatalogOptions.Any(iqo => iqo.ResourceURL == oio.ResourceURL))
                    {
                        NordaTiaCatalogOption imgOption = flowProject.FlowMasterDataContext.NordaTiaCatalogOptions.First(iqo => iqo.ResourceURL == oio.ResourceURL);

                        if (!AllUnitCatagories.ContainsKey(imgOption.NordaTiaCatalogOptionGroup.Label))
                        {
                            AllUnitCatagories.Add(imgOption.NordaTiaCatalogOptionGroup.Label, new Dictionary<string, List<object>>());
                        }

                        if (!AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label].ContainsKey(imgOption.Label))
                        {
                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label].Add(imgOption.Label, new List<object>());
                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add(0);

                            if (string.IsNullOrEmpty(imgOption.SKU))
                            {
                                AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add("");
                            }
                            else
                            {
                                AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add(imgOption.SKU);
                            }

                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add(imgOption.Price);
                            // Options store "" at index 3, so every tally list has the four
                            // entries the XML writer reads.
                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add("");
                        }

                        AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label][0] = (int)AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label][0] + 1;
                    }
                }
            }

            XmlDocument xmldoc = new XmlDocument();
            // Version 1.0 only; the declaration carries no encoding or standalone attribute.
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", null, null);
            xmldoc.AppendChild(xmldecl);

            XmlElement rootNode = xmldoc.CreateElement("OrderReport");
            xmldoc.AppendChild(rootNode);

            {
                XmlElement OrderHeaderNode = xmldoc.CreateElement("OrderHeader");
                rootNode.AppendChild(OrderHeaderNode);

                XmlElement OrgNameNode = xmldoc.CreateElement("OrganizationName");
                // Organization name and lab customer ID come from the studio, not from shipOrg.
                OrgNameNode.InnerText = flowProject.Studio.OrganizationName;
                OrderHeaderNode.AppendChild(OrgNameNode);

                XmlElement labCustIDXMLNode = xmldoc.CreateElement("LabCustomerID");
                labCustIDXMLNode.InnerText = flowProject.Studio.LabCustomerID;
                OrderHeaderNode.AppendChild(labCustIDXMLNode);

                XmlElement projectNameNode = xmldoc.CreateElement("ProjectName");
                projectNameNode.InnerText = flowProject.FlowProjectName;
                OrderHeaderNode.AppendChild(projectNameNode);

                XmlElement orderNode = xmldoc.CreateElement("OrderID");
                // orderID is written as given; the lab ID parsing done in GetBillingReport does
                // not happen here.
                orderNode.InnerText = orderID;
                OrderHeaderNode.AppendChild(orderNode);

                if (IQOrderIdList.Count > 0)
                {
                    XmlElement iqorderidsNode = xmldoc.CreateElement("IQOrderIDs");
                    // Multiple IDs are joined with ", " into the text of a single element, and the
                    // tokens and notes below are joined the same way.
                    iqorderidsNode.InnerText = string.Join(", ", IQOrderIdList);
                    OrderHeaderNode.AppendChild(iqorderidsNode);
                }

                if (IdList.Count > 0)
                {
                    XmlElement web_orderidsNode = xmldoc.CreateElement("WebOrderIDs");
                    web_orderidsNode.InnerText = string.Join(", ", IdList);
                    OrderHeaderNode.AppendChild(web_orderidsNode);
                }

                if (tokenList.Count > 0)
                {
                    XmlElement tokensNode = xmldoc.CreateElement("WebAuthorizationTokens");
                    tokensNode.InnerText = string.Join(", ", tokenList);
                    OrderHeaderNode.AppendChild(tokensNode);
                }

                if (noteList.Count > 0)
                {
                    XmlElement notesNode = xmldoc.CreateElement("Notes");
                    notesNode.InnerText = string.Join(", ", noteList);
                    OrderHeaderNode.AppendChild(notesNode);
                }

                {
                    XmlElement reportdateNode = xmldoc.CreateElement("ReportDate");
                    // DateTime.Now.ToString() uses the current culture's date and time format.
                    reportdateNode.InnerText = DateTime.Now.ToString();

                    OrderHeaderNode.AppendChild(reportdateNode);
                    XmlElement orderForm = xmldoc.CreateElement("OrderForm");
                    // OrderFormXML belongs to another document, so it is imported with its whole
                    // subtree before it can be appended. The imported copy sits inside a new
                    // OrderForm element.
                    orderForm.AppendChild(orderForm.OwnerDocument.ImportNode(OrderFormXML, true));
                    OrderHeaderNode.AppendChild(orderForm);

                    if (OrderOptionsXML != null)
                    {
                        // The options XML is imported the same way but appended straight to the
                        // header, without a wrapper element.
                        OrderHeaderNode.AppendChild(orderForm.OwnerDocument.ImportNode(OrderOptionsXML, true));
                    }

                    {
                        string orderSource = "Flow";
                        // Only the first package decides the source, so the list must not be
                        // empty. The Web check runs last, so a package with both a web ID and an
                        // NordaTia ID reports "Web".
                        if ((CurrentOrderPackages[0].IQOrderID ?? 0) > 0)
                        {
                            orderSource = "NordaTia";
                        }
                        if ((CurrentOrderPackages[0].WebOrderID ?? 0) > 0)
                        {
                            orderSource = "Web";
                        }

                        XmlElement orderSourceNode = xmldoc.CreateElement("OrderSource");
                        orderSourceNode.InnerText = orderSource;
                        OrderHeaderNode.AppendChild(orderSourceNode);
                    }


                    {
                        // Contact details all come from the studio record.
                        XmlElement contactInfoNode = xmldoc.CreateElement("ContactInfo");
                        OrderHeaderNode.AppendChild(contactInfoNode);

                        XmlElement nameNode = xmldoc.CreateElement("ContactName");
                        nameNode.InnerText = flowProject.Studio.OrganizationContactName;
                        contactInfoNode.AppendChild(nameNode);

                        XmlElement phoneNode = xmldoc.CreateElement("ContactPhone");
                        phoneNode.InnerText = flowProject.Studio.OrganizationContactPhone;
                        contactInfoNode.AppendChild(phoneNode);

                        XmlElement emailNode = xmldoc.CreateElement("ContactEmail");
                        emailNode.InnerText = flowProject.Studio.OrganizationContactEmail;
                        contactInfoNode.AppendChild(emailNode);
                    }

                    {
                        XmlElement billingInfoNode = xmldoc.CreateElement("BillingInfo");
                        OrderHeaderNode.AppendChild(billingInfoNode);
                        {
                            // The billing name comes from shipOrg, while the billing address lines
                            // below come from the studio.
                            XmlElement nameNode = xmldoc.CreateElement("BillingName");
                            nameNode.InnerText = shipOrg.OrganizationName;
                            billingInfoNode.AppendChild(nameNode);

                            XmlElement addressNode = xmldoc.CreateElement("BillingAddress");
                            addressNode.InnerText = flowProject.Studio.OrganizationAddressLine1;
                            billingInfoNode.AppendChild(addressNode);

                            // Both address lines use the element name BillingAddress, so readers
                            // see two sibling elements in line order.
                            XmlElement addressNode2 = xmldoc.CreateElement("BillingAddress");
                            addressNode2.InnerText = flowProject.Studio.OrganizationAddressLine2;
                            billingInfoNode.AppendChild(addressNode2);

                            XmlElement cityNode = xmldoc.CreateElement("BillingCity");
                            cityNode.InnerText = flowProject.Studio.OrganizationCity;
                            billingInfoNode.AppendChild(cityNode);

                            XmlElement stateNode = xmldoc.CreateElement("BillingState");
                            stateNode.InnerText = flowProject.Studio.OrganizationStateCode;
                            billingInfoNode.AppendChild(stateNode);

                            XmlElement zipNode = xmldoc.CreateElement("BillingZip");
                            zipNode.InnerText = flowProject.Studio.OrganizationZipCode;
                            billingInfoNode.AppendChild(zipNode);
                        }

                        XmlElement shippingInfoNode = xmldoc.CreateElement("ShippingInfo");
                        OrderHeaderNode.AppendChild(shippingInfoNode);
                        {
                            // ShipTo reads Studio or School. School wins when both flags are set,
                            // and the element is left empty when neither is set.
                            XmlElement shiptoNode = xmldoc.CreateElement("ShipTo");
                            if (shipOrg.IsStudio)
                            {
                                shiptoNode.InnerText = "Studio";
                            }
                            if (shipOrg.IsSchool)
                            {
                                shiptoNode.InnerText = "School";
                            }
                            shippingInfoNode.AppendChild(shiptoNode);

                            XmlElement nameNode = xmldoc.CreateElement("ShippingName");
                            nameNode.InnerText = shipOrg.OrganizationName;
                            shippingInfoNode.AppendChild(nameNode);

                            XmlElement addressNode = xmldoc.CreateElement("ShippingAddress");
                            addressNode.InnerText = shipOrg.OrganizationShippingAddressLine1;
                            shippingInfoNode.AppendChild(addressNode);

                            XmlElement address2Node = xmldoc.CreateElement("ShippingAddress");
                            address2Node.InnerText = shipOrg.OrganizationShippingAddressLine2;
                            shippingInfoNode.AppendChild(address2Node);

                            XmlElement cityNode = xmldoc.CreateElement("ShippingCity");
                            cityNode.InnerText = shipOrg.OrganizationShippingCity;
                            shippingInfoNode.AppendChild(cityNode);

                            XmlElement stateNode = xmldoc.CreateElement("ShippingState");
                            stateNode.InnerText = shipOrg.OrganizationShippingStateCode;
                            shippingInfoNode.AppendChild(stateNode);

                            XmlElement zipNode = xmldoc.CreateElement("ShippingZip");
                            zipNode.InnerText = shipOrg.OrganizationShippingZipCode;
                            shippingInfoNode.AppendChild(zipNode);

                            // ProductCategories is appended to the root after OrderHeader, even
                            // though it is built inside the shipping block. The grand total it
                            // accumulates is written back into OrderHeader once all categories are
                            // done.
                            double grandTotalCost = 0;
                            XmlElement productCatsNode = xmldoc.CreateElement("ProductCategories");
                            rootNode.AppendChild(productCatsNode);
                            foreach (KeyValuePair<string, Dictionary<string, List<object>>> pc in AllUnitCatagories)
                            {
                                XmlElement productCatNode = xmldoc.CreateElement("ProductCategory");
                                productCatsNode.AppendChild(productCatNode);

                                XmlElement pcDescNode = xmldoc.CreateElement("Description");
                                pcDescNode.InnerText = pc.Key;
                                productCatNode.AppendChild(pcDescNode);

                                int totalQty = 0;
                                double totalCost = 0;

                                XmlElement productsNode = xmldoc.CreateElement("Products");
                                productCatNode.AppendChild(productsNode);

                                foreach (KeyValuePair<string, List<object>> p in pc.Value)
                                {
                                    totalQty += (int)p.Value[0];
                                    // Line cost is count times price, with both converted through
                                    // their text form. Example: a count of 3 and a price of 4.50
                                    // add 13.50 to the category total.
                                    totalCost += (double)(Convert.ToDouble(p.Value[0].ToString()) * Convert.ToDouble(p.Value[2].ToString()));
                                    {
                                        XmlElement productNode = xmldoc.CreateElement("Product");
                                        productsNode.AppendChild(productNode);

                                        XmlElement productDescNode = xmldoc.CreateElement("Description");
                                        productDescNode.InnerText = p.Key;
                                        productNode.AppendChild(productDescNode);

                                        XmlElement productSKUNode = xmldoc.CreateElement("SKU");
                                        productSKUNode.InnerText = p.Value[1].ToString();
                                        productNode.AppendChild(productSKUNode);

                                        XmlElement productIDNode = xmldoc.CreateElement("ProductID");
                                        productIDNode.InnerText = p.Value[3].ToString(); //this is actually the ResourceURL;
                                        productNode.AppendChild(productIDNode);

                                        XmlElement productCostNode = xmldoc.CreateElement("Cost");
                                        // Cost is the price's own ToString text after a dollar
                                        // sign, while totals are formatted with exactly two
                                        // decimals.
                                        productCostNode.InnerText = "$" + p.Value[2].ToString();
                                        productNode.AppendChild(productCostNode);

                                        XmlElement productQty = xmldoc.CreateElement("Qty");
                                        productQty.InnerText = p.Value[0].ToString();
                                        productNode.AppendChild(productQty);

                                        XmlElement productTotalCostNode = xmldoc.CreateElement("Total");
                                        // Example: a count of 3 and a price of 4.50 give a Total
                                        // of $13.50.
                                        productTotalCostNode.InnerText = "$" + (Convert.ToDouble(p.Value[0]) * Convert.ToDouble(p.Value[2])).ToString("0.00");
                                        productNode.AppendChild(productTotalCostNode);
                                    }
                                }

                                XmlElement totalQtyNode = xmldoc.CreateElement("TotalQty");
                                totalQtyNode.InnerText = totalQty.ToString();
                                productCatNode.AppendChild(totalQtyNode);

                                XmlElement totalCostNode = xmldoc.CreateElement("TotalCost");
                                totalCostNode.InnerText = "$" + totalCost.ToString("0.00");
                                productCatNode.AppendChild(totalCostNode);

                                grandTotalCost += totalCost;
                            }

                            // The sum of every category total, appended to OrderHeader rather than
                            // to ProductCategories.
                            XmlElement grandTotalNode = xmldoc.CreateElement("TotalCost");
                            grandTotalNode.InnerText = "$" + grandTotalCost.ToString("0.00");
                            OrderHeaderNode.AppendChild(grandTotalNode);
                        }

                    }
                }
            }

            return xmldoc;
        }


        /// <summary>
        /// Builds the printable lab billing report and returns the group/product tally through
        /// AllUnitCatagories, whose lists hold the count, SKU and price at indexes 0 to 2. Any null
        /// input is derived here: packages from the order ID, images from the packages'
        /// original-image nodes, and the ship-to organization from the first package.
        /// </summary>
        public static C1PrintDocument GetBillingReport(FlowProject flowProject, string orderID, List<OrderPackage> CurrentOrderPackages, List<SubjectImagePlus> OrderSubjectImages, Organization shipOrg, out Dictionary<string, Dictionary<string, List<object>>> AllUnitCatagories)
        {
            string labOrderID = "all";

            // These checks run in order, and the first match wins. Any ID containing "new orders"
            // maps to "new orders", and "new online orders" maps to null. An ID shaped like "123 - text" keeps
            // only the part before " - ".
            if (orderID.ToLower() == "new online orders")
            {
                labOrderID = null;
            }

            else if (orderID.ToLower().Contains("new orders"))
            {
                labOrderID = "new orders";
            }
            else if (orderID.ToLower().Contains(" - "))
            {
                // Example: "12 - Spring" keeps "12", which later selects the packages whose
                // LabOrderID is 12.
                labOrderID = orderID.Split(new[] { " - " }, StringSplitOptions.None)[0];
            }
            else if (orderID.ToLower().Contains("all"))
            {
                labOrderID = "all";
            }
            else
            {
                // Any other ID is used as-is and selects packages only if it parses as an integer.
                labOrderID = orderID;
            }

            // Packages passed in by the caller are used unchanged, and the order ID then only
            // appears as header text.
            if (CurrentOrderPackages == null)
            {
                int parseResult = 0;
                if (labOrderID == null)
                {
                    // A null lab ID selects NordaTia orders that have not yet been assigned a lab
                    // order.
                    CurrentOrderPackages = flowProject.AllFlowOrders.Where(o => o.IQOrderID != null && o.LabOrderID == null).ToList();
                }
                else if (labOrderID == "new orders")
                {
                    // Manual orders not yet sent to a lab: no IQOrderID and no LabOrderID.
                    CurrentOrderPackages = flowProject.AllFlowOrders.Where(o => o.IQOrderID == null && o.LabOrderID == null).ToList();
                }
                else if (labOrderID == "all")
                {
                    CurrentOrderPackages = flowProject.AllFlowOrders.ToList();
                }
                else if (int.TryParse(labOrderID, out parseResult))
                {
                    // A numeric lab ID selects exactly the packages recorded against that lab
                    // order.
                    CurrentOrderPackages = flowProject.AllFlowOrders.Where(o => o.LabOrderID == parseResult).ToList();
                }
            }

            // Images come from node type 1 of each ordered product. An entry with the same image,
            // background and path is added only once, so options on an image used in several
            // products are tallied once.
            if (OrderSubjectImages == null)
            {
                OrderSubjectImages = new List<SubjectImagePlus>();
                foreach (OrderPackage op in CurrentOrderPackages)
                {
                    foreach (OrderProduct p in op.OrderProducts)
                    {
                        foreach (OrderProductNode opn in p.OrderProductNodes)
                        {
                            if (opn.SubjectImage != null && opn.NordaTiaProductNodeType == 1) //make sure it's the original, not the cropped image or something else.
                            {
                                SubjectImagePlus sip = new SubjectImagePlus(opn.SubjectImage, null, null, null, false, null);

                                if (!OrderSubjectImages.Any(b => b.SubjectImage == sip.SubjectImage && b.Background == sip.Background && b.NewImagePath == sip.NewImagePath))
                                {
                                    OrderSubjectImages.Add(sip);
                                }
                            }
                        }
                    }
                }
            }

            // A missing ship-to organization is built from the first package's shipping fields.
            // The name is the shipping first name, a space, then the shipping last name.
            if (shipOrg == null && CurrentOrderPackages.Count > 0)
            {
                shipOrg = new Organization();
                shipOrg.OrganizationShippingAddressLine1 = CurrentOrderPackages[0].ShippingAddress;
                shipOrg.OrganizationShippingCity = CurrentOrderPackages[0].ShippingCity;
                shipOrg.OrganizationShippingStateCode = CurrentOrderPackages[0].ShippingState;
                shipOrg.OrganizationShippingZipCode = CurrentOrderPackages[0].ShippingZip;
                shipOrg.OrganizationName = CurrentOrderPackages[0].ShippingFirstName + " " + CurrentOrderPackages[0].ShippingLastName;
            }

            // The same tally as in GetXMLBillingReport without the ResourceURL slot. The caller
            // receives this dictionary once the method returns.
            AllUnitCatagories = new Dictionary<string, Dictionary<string, List<object>>>();
            List<NordaTiaProduct> allIQProducts = new List<NordaTiaProduct>();

            List<string> IQOrderIdList = new List<string>();
            List<string> notesList = new List<string>();

            // Counting follows the XML builder's rules: deleted subject orders are skipped, units
            // rise by Qty times Quantity, and products are matched by ResourceURL.
            foreach (OrderPackage p in CurrentOrderPackages)
            {
                if (!p.SubjectOrder.IsMarkedForDeletion)
                {
                    if (p.IQOrderID != null)
                    {
                        if ((p.IQOrderID ?? 0) > 0)
                        {
                            IQOrderIdList.Add((p.IQOrderID ?? 0).ToString());
                        }
                    }

                    if (!string.IsNullOrEmpty(p.Notes))
                    {
                        notesList.Add(p.Notes);
                    }

                    foreach (OrderProduct prod in p.OrderProducts)
                    {
                        for (int i = 0; i < p.Qty; i++)
                        {
                            for (int j = 0; j < (prod.Quantity ?? 0); j++)
                            {
                                NordaTiaProduct iqProduct = flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.PrimaryKey == prod.NordaTiaProductPk);

                                iqProduct = flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.ResourceURL == prod.ResourceURL);

                                if (iqProduct != null)
                                {
                                    allIQProducts.Add(iqProduct);

                                    if (!AllUnitCatagories.ContainsKey(iqProduct.NordaTiaProductGroup.Label))
                                    {
                                        AllUnitCatagories.Add(iqProduct.NordaTiaProductGroup.Label, new Dictionary<string, List<object>>());
                                    }

                                    if (!AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label].ContainsKey(iqProduct.Label))
                                    {
                                        AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label].Add(iqProduct.Label, new List<object>());
                                        AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(0);

                                        if (string.IsNullOrEmpty(iqProduct.SKU))
                                        {
                                            AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add("");
                                        }
                                        else
                                        {
                                            AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(iqProduct.SKU);
                                        }

                                        AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label].Add(iqProduct.Price);
                                    }

                                    AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label][0] = (int)AllUnitCatagories[iqProduct.NordaTiaProductGroup.Label][iqProduct.Label][0] + 1;
                                }
                            }
                        }
                    }
                }
            }

            // Each image option counts once per image it is attached to, matched to a catalog
            // option by ResourceURL.
            foreach (SubjectImagePlus sip in OrderSubjectImages)
            {
                foreach (OrderImageOption oio in sip.SubjectImage.OrderImageOptions)
                {
                    if (flowProject.FlowMasterDataContext.NordaTiaCatalogOptions.Any(iqo => iqo.ResourceURL == oio.ResourceURL))
                    {
                        NordaTiaCatalogOption imgOption = flowProject.FlowMasterDataContext.NordaTiaCatalogOptions.First(iqo => iqo.ResourceURL == oio.ResourceURL);

                        if (!AllUnitCatagories.ContainsKey(imgOption.NordaTiaCatalogOptionGroup.Label))
                        {
                            AllUnitCatagories.Add(imgOption.NordaTiaCatalogOptionGroup.Label, new Dictionary<string, List<object>>());
                        }

                        if (!AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label].ContainsKey(imgOption.Label))
                        {
                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label].Add(imgOption.Label, new List<object>());
                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add(0);

                            if (string.IsNullOrEmpty(imgOption.SKU))
                            {
                                AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add("");
                            }
                            else
                            {
                                AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add(imgOption.SKU);
                            }

                            AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label].Add(imgOption.Price);
                        }

                        AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label][0] = (int)AllUnitCatagories[imgOption.NordaTiaCatalogOptionGroup.Label][imgOption.Label][0] + 1;
                    }
                }
            }

            C1PrintDocument doc = new C1PrintDocument();
            // StartDoc and EndDoc bracket every body addition; the document is returned only after
            // EndDoc.
            doc.StartDoc();

            // The page uses a fixed 216 by 279 mm size instead of the printer's paper.
            doc.PageLayout.PageSettings.UsePrinterPaperSize = false;
            doc.PageLayout.PageSettings.Width = (Unit)"216mm";
            doc.PageLayout.PageSettings.Height = (Unit)"279mm";
            doc.PageLayout.PageSettings.TopMargin = (Unit)"10mm";

            {
                RenderTable RenderTableDate = new RenderTable();
                RenderTableDate.Width = (Unit)"100%";
                RenderTableDate.ColumnSizingMode = TableSizingModeEnum.Equal;
                // Zero-width grid lines make these layout tables borderless.
                RenderTableDate.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                RenderTableDate.CellStyle.Padding.All = (Unit)"5mm";
                RenderTableDate.CellStyle.Padding.Top = (Unit)"0mm";

                // Short date in the current culture, aligned to the top right.
                RenderTableDate.Cells[0, 0].Text = DateTime.Now.ToShortDateString();

                RenderTableDate.Style.Font = new Font("Tahoma", 10);
                RenderTableDate.Style.TextAlignHorz = AlignHorzEnum.Right;
                RenderTableDate.Style.TextAlignVert = AlignVertEnum.Top;

                doc.Body.Children.Add(RenderTableDate);
            }

            {
                RenderTable RenderTableTitle = new RenderTable();
                RenderTableTitle.Width = (Unit)"100%";
                RenderTableTitle.ColumnSizingMode = TableSizingModeEnum.Equal;
                RenderTableTitle.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                RenderTableTitle.CellStyle.Padding.All = (Unit)"5mm";
                RenderTableTitle.CellStyle.Padding.Top = (Unit)"0mm";

                RenderTableTitle.Cells[0, 0].Text = "Lab Billing Report";

                RenderTableTitle.Style.Font = new Font("Tahoma", 18);
                RenderTableTitle.Style.TextAlignHorz = AlignHorzEnum.Center;

                doc.Body.Children.Add(RenderTableTitle);
            }
            // The default source label is replaced only when the first package has a positive
            // IQOrderID. There is no web-order case here, and an empty package list keeps the
            // default.
            string orderSource = "Flow";
            if (CurrentOrderPackages.Count > 0)
            {
                if ((CurrentOrderPackages[0].IQOrderID ?? 0) > 0)
                {
                    orderSource = "NordaTia";
                }
            }

            {
                // Rows 0 to 4 always appear. IQ IDs and notes use fixed rows 5 and 6, so notes
                // without any IDs leave row 5 empty.
                RenderTable headerTable = new RenderTable();
                headerTable.Width = Unit.Auto;
                headerTable.ColumnSizingMode = TableSizingModeEnum.Equal;
                headerTable.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                headerTable.CellStyle.Padding.Right = (Unit)"2mm";

                headerTable.Cells[0, 0].Text = "Studio:";
                headerTable.Cells[0, 1].Text = flowProject.Studio.OrganizationName;

                headerTable.Cells[1, 0].Text = "Lab Customer ID:";
                headerTable.Cells[1, 1].Text = flowProject.Studio.LabCustomerID;

                headerTable.Cells[2, 0].Text = "Project:";
                headerTable.Cells[2, 1].Text = flowProject.FlowProjectDesc;

                headerTable.Cells[3, 0].Text = "Order:";
                headerTable.Cells[3, 1].Text = orderID;

                headerTable.Cells[4, 0].Text = "Order Source:";
                headerTable.Cells[4, 1].Text = orderSource;

                if (IQOrderIdList.Count > 0)
                {
                    headerTable.Cells[5, 0].Text = "IQ Order IDs:";
                    headerTable.Cells[5, 1].Text = string.Join(", ", IQOrderIdList);
                }

                if (notesList.Count > 0)
                {
                    headerTable.Cells[6, 0].Text = "Order Notes:";
                    headerTable.Cells[6, 1].Text = string.Join(", ", notesList);
                }

                headerTable.Style.Font = new Font("Tahoma", 12);
                headerTable.Style.TextAlignHorz = AlignHorzEnum.Left;

                doc.Body.Children.Add(headerTable);
            }

            double grandTotalCost = 0;
            // Each category gets a heading, a table with a header row, one row per product, a bold
            // TOTAL row, and then a rule line.
            foreach (KeyValuePair<string, Dictionary<string, List<object>>> pc in AllUnitCatagories)
            {
                RenderField CatField = new RenderField();
                CatField.Height = (Unit)".50";
                CatField.Style.Font = new Font("Tahoma", 14);
                CatField.Text = pc.Key;
                CatField.Style.TextAlignVert = AlignVertEnum.Bottom;

                doc.Body.Children.Add(CatField);

                RenderTable rt = new RenderTable();
                rt.Width = Unit.Auto;
                rt.ColumnSizingMode = TableSizingModeEnum.Equal;
                rt.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                rt.CellStyle.Padding.All = (Unit)"1mm";

                doc.Body.Children.Add(rt);

                // Row 0 is the column header, so product rows start at 1, and once the loop ends,
                // row points at the totals row.
                int row = 1;
                rt.Cells[0, 0].Text = "Product";
                rt.Cells[0, 1].Text = "SKU";
                rt.Cells[0, 2].Text = "Cost";
                rt.Cells[0, 3].Text = "Qty";
                rt.Cells[0, 4].Text = "Total";

                rt.Rows[0].Style.FontBold = true;
                rt.Rows[0].Style.FontUnderline = true;

                int totalQty = 0;
                double totalCost = 0;
                foreach (KeyValuePair<string, List<object>> p in pc.Value)
                {
                    totalQty += (int)p.Value[0];
                    // Example: a count of 2 and a price of 7.25 add 14.50 to the category total
                    // and print Total $14.50.
                    totalCost += (double)(Convert.ToDouble(p.Value[0].ToString()) * Convert.ToDouble(p.Value[2].ToString()));

                    rt.Cells[row, 0].Text = p.Key + ": ";
                    rt.Cells[row, 1].Text = p.Value[1].ToString();
                    rt.Cells[row, 2].Text = "$" + p.Value[2].ToString();
                    rt.Cells[row, 3].Text = p.Value[0].ToString();
                    rt.Cells[row, 4].Text = "$" + (Convert.ToDouble(p.Value[0]) * Convert.ToDouble(p.Value[2])).ToString("0.00");

                    row++;
                }

                rt.Cells[row, 0].Text = "TOTAL:";
                rt.Cells[row, 1].Text = "";
                rt.Cells[row, 2].Text = "";
                rt.Cells[row, 3].Text = totalQty.ToString();
                rt.Cells[row, 4].Text = "$" + totalCost.ToString("0.00");
                rt.Rows[row].Style.FontBold = true;
                // Underlines the last product row to set it apart from the totals. A category is
                // created only when its first product is added, so row - 1 is never the header
                // row.
                rt.Rows[row - 1].Style.FontUnderline = true;

                doc.Body.Children.Add(new RenderLine());

                grandTotalCost += totalCost;
            }

            RenderField TotalField = new RenderField();
            TotalField.Height = (Unit)".50";
            TotalField.Style.Font = new Font("Tahoma", 14);
            // The grand total across all categories, with two decimals.
            TotalField.Text = "Total: $" + grandTotalCost.ToString("0.00");
            TotalField.Style.TextAlignVert = AlignVertEnum.Bottom;

            doc.Body.Children.Add(TotalField);

            doc.EndDoc();
            return doc;
        }

        /// <summary>
        /// Lays the catalog out as a three-column grid of cards: packages in SortOrder, then image
        /// options when includeImageOptions is set, then every background. Each card is a
        /// one-column table with the name in row 0, an optional barcode spanning rows 1 and 2,
        /// price text in row 3, and package contents from row 4 on. The grid position carries over
        /// between the three groups, so they fill one continuous grid.
        /// </summary>
        public static C1PrintDocument GetCatalogReport(FlowCatalog FlowCatalog, bool includeBarCodes, bool includeProducts, bool includeImageOptions, List<GreenScreenBackground> Backgrounds)
        {
            C1PrintDocument doc = new C1PrintDocument();
            doc.StartDoc();

            doc.PageLayout.PageSettings.UsePrinterPaperSize = false;
            doc.PageLayout.PageSettings.Width = (Unit)"216mm";
            doc.PageLayout.PageSettings.Height = (Unit)"279mm";
            doc.PageLayout.PageSettings.TopMargin = (Unit)"10mm";
            doc.PageLayout.PageSettings.LeftMargin = (Unit)"10mm";


            {
                RenderTable RenderTableDate = new RenderTable();
                RenderTableDate.Width = (Unit)"100%";
                RenderTableDate.ColumnSizingMode = TableSizingModeEnum.Equal;
                RenderTableDate.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                RenderTableDate.CellStyle.Padding.All = (Unit)"5mm";
                RenderTableDate.CellStyle.Padding.Top = (Unit)"0mm";

                RenderTableDate.Cells[0, 0].Text = "Catalog Package Report - " + DateTime.Now.ToShortDateString();

                RenderTableDate.Style.Font = new Font("Tahoma", 10);
                RenderTableDate.Style.TextAlignHorz = AlignHorzEnum.Right;
                RenderTableDate.Style.TextAlignVert = AlignVertEnum.Top;

                doc.Body.Children.Add(RenderTableDate);
            }

            {
                RenderTable RenderTableTitle = new RenderTable();
                RenderTableTitle.Width = (Unit)"100%";
                RenderTableTitle.ColumnSizingMode = TableSizingModeEnum.Equal;
                RenderTableTitle.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                RenderTableTitle.CellStyle.Padding.All = (Unit)"5mm";
                RenderTableTitle.CellStyle.Padding.Top = (Unit)"0mm";

                RenderTableTitle.Cells[0, 0].Text = FlowCatalog.FlowCatalogDesc;

                RenderTableTitle.Style.Font = new Font("Tahoma", 18);
                RenderTableTitle.Style.TextAlignHorz = AlignHorzEnum.Center;

                doc.Body.Children.Add(RenderTableTitle);
            }

            // Outer grid in which each cell holds one card table, separated by dashed grey lines.
            RenderTable mainTable = new RenderTable();
            mainTable.Width = Unit.Auto;
            mainTable.Style.GridLines.All = new LineDef((Unit)0.02, Color.FromRgb(120, 120, 120), System.Drawing.Drawing2D.DashStyle.Dash);
            mainTable.ColumnSizingMode = TableSizingModeEnum.Equal;
            mainTable.CellStyle.Padding.All = (Unit)"2mm";
            doc.Body.Children.Add(mainTable);

            // Next free grid cell, advanced after every card.
            int row = 0;
            int col = 0;

            foreach (ProductPackage p in FlowCatalog.ProductPackages.OrderBy(p => p.SortOrder))
            {
                RenderTable rt = new RenderTable();
                rt.Width = (Unit)2.4;
                rt.ColumnSizingMode = TableSizingModeEnum.Equal;
                rt.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                rt.CellStyle.Padding.All = (Unit)0.02;


                mainTable.Cells[row, col].Area.Children.Add(rt);


                rt.Cols[0].Style.TextAlignHorz = AlignHorzEnum.Center;

                rt.Cells[0, 0].Text = p.ProductPackageDesc;
                rt.Cells[0, 0].Style.Font = new Font("Tahoma", 14);

                // Barcode text is framed by asterisks, the Code 39 start and stop characters,
                // around the upper-cased map code. An empty Map skips both the barcode and the
                // price row.
                if (includeBarCodes && p.Map.Length > 0)
                {
                    // The .PKG. prefix tells packages apart from options (.PKO.) and backgrounds
                    // (.BKG.) when a barcode is scanned.
                    rt.Cells[1, 0].Text = "*.PKG." + p.Map.ToUpper() + "*";
                    rt.Cells[1, 0].SpanRows = 2;
                    rt.Cells[1, 0].Style.Font = new Font("BC C39 2 to 1 Narrow", 40);

                    rt.Cells[3, 0].Text = "(" + p.Map + ") - $" + p.Price.ToString();
                }

                // Product lines start at row 4 even without a barcode, leaving rows 1 to 3 empty.
                int lastRow = 4;
                if (includeProducts)
                {
                    foreach (ProductPackageComposition ppc in p.ProductPackageCompositions)
                    {
                        rt.Cells[lastRow, 0].Text = "(Qty: " + ppc.Quantity.ToString() + ") - " + ppc.DisplayLabel;
                        rt.Cells[lastRow, 0].Style.TextAlignHorz = AlignHorzEnum.Left;
                        lastRow++;
                    }
                }

                // Example: the first five cards land at (0,0), (0,1), (0,2), (1,0) and (1,1), and
                // the next card, from any group, goes to (1,2).
                if (col == 2)
                {
                    col = 0;
                    row++;
                }
                else
                {
                    col++;
                }
            }

            if (includeImageOptions)
            {
                foreach (FlowCatalogOption fco in FlowCatalog.FlowCatalogImageOptionList)
                {
                    RenderTable rt = new RenderTable();
                    rt.Width = (Unit)2.4;
                    rt.ColumnSizingMode = TableSizingModeEnum.Equal;
                    rt.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                    rt.CellStyle.Padding.All = (Unit)0.02;


                    mainTable.Cells[row, col].Area.Children.Add(rt);


                    rt.Cols[0].Style.TextAlignHorz = AlignHorzEnum.Center;

                    // Option cards take the label from the linked catalog option but use their own
                    // Map and Price for the barcode and price line.
                    rt.Cells[0, 0].Text = fco.NordaTiaCatalogOption.Label;
                    rt.Cells[0, 0].Style.Font = new Font("Tahoma", 14);

                    if (includeBarCodes && fco.Map.Length > 0)
                    {
                        rt.Cells[1, 0].Text = "*.PKO." + fco.Map.ToUpper() + "*";
                        rt.Cells[1, 0].SpanRows = 2;
                        rt.Cells[1, 0].Style.Font = new Font("BC C39 2 to 1 Narrow", 40);

                        rt.Cells[3, 0].Text = "(" + fco.Map + ") - $" + fco.Price.ToString();
                    }

                    if (col == 2)
                    {
                        col = 0;
                        row++;
                    }
                    else
                    {
                        col++;
                    }
                }
            }

            // Backgrounds are listed whatever the includeProducts and includeImageOptions flags
            // say. Their barcode encodes the upper-cased display name at a smaller font size, and
            // row 3 is left blank.
            foreach (Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground background in Backgrounds)
            {
                string backgroundName = background.DisplayName;
                RenderTable rt = new RenderTable();
                rt.Width = (Unit)2.4;
                rt.ColumnSizingMode = TableSizingModeEnum.Equal;
                rt.Style.GridLines.All = new LineDef((Unit)0, Color.FromRgb(0, 0, 0));
                rt.CellStyle.Padding.All = (Unit)0.02;


                mainTable.Cells[row, col].Area.Children.Add(rt);


                rt.Cols[0].Style.TextAlignHorz = AlignHorzEnum.Center;

                rt.Cells[0, 0].Text = backgroundName;
                rt.Cells[0, 0].Style.Font = new Font("Tahoma", 14);

                if (includeBarCodes && backgroundName.Length > 0)
                {
                    rt.Cells[1, 0].Text = "*.BKG." + backgroundName.ToUpper() + "*";
                    rt.Cells[1, 0].SpanRows = 2;
                    rt.Cells[1, 0].Style.Font = new Font("BC C39 2 to 1 Narrow", 30);

                    rt.Cells[3, 0].Text = "";
                }

                if (col == 2)
                {
                    col = 0;
                    row++;
                }
                else
                {
                    col++;
                }
            }


            doc.EndDoc();
            return doc;
        }

        /// <summary>
        /// Loads the Slate_3up layout from the reports folder and gives it an in-memory table. The
        /// table has five fixed columns plus one per project subject field, and one row for each
        /// subject in the subject list's View. The connection string and record source are set
        /// first, then Recordset is assigned the built table.
        /// </summary>
        public static C1Report GetSlateReport(FlowProject flowProject)
        {
            C1Report report = new C1Report();
            string defPath = Path.Combine(FlowContext.FlowReportsDirPath, "Slate_3up.xml");
            report.Load(defPath, "Slate_3up");

            report.DataSource.ConnectionString = flowProject.ConnectionString;
            report.DataSource.RecordSource = "Subject";

            DataTable dtable = new DataTable();

            dtable.Columns.Add("TicketCodeBarCode");
            dtable.Columns.Add("FormalFullName");
            dtable.Columns.Add("ProjectOrganizationName");
            dtable.Columns.Add("ProjectName");
            dtable.Columns.Add("SubjectImageCount");

            foreach (Schema.LinqModel.DataContext.ProjectSubjectField psf in flowProject.ProjectSubjectFieldList)
            {
                // Columns are named after field descriptions. DataTable rejects duplicate column
                // names, so two fields with the same description, or one named like a fixed
                // column, make Add throw.
                dtable.Columns.Add(psf.ProjectSubjectFieldDesc);
            }

            foreach (Subject subject in flowProject.SubjectList.View)
            {
                DataRow row = dtable.NewRow();
                // The ticket code framed as a barcode with the .NST. prefix.
                row["TicketCodeBarCode"] = "*.NST." + subject.TicketCode + "*";
                row["SubjectImageCount"] = subject.SubjectImages.Count;
                row["FormalFullName"] = subject.FormalFullName;
                row["ProjectOrganizationName"] = flowProject.Organization.OrganizationName;
                row["ProjectName"] = flowProject.FlowProjectName;


                foreach (Schema.LinqModel.DataContext.ProjectSubjectField psf in flowProject.ProjectSubjectFieldList)
                {
                    // Each value is stored under the field's description column but read from the
                    // subject's data row by the field's display name.
                    row[psf.ProjectSubjectFieldDesc] = subject.SubjectDataRow[psf.ProjectSubjectFieldDisplayName];
                }
                dtable.Rows.Add(row);
            }


            report.DataSource.Recordset = dtable;
            return report;
        }

        /// <summary>
        /// Loads a report layout by file name from the reports folder and points it at either the
        /// master database or the project database. It then selects the data: one recognized class
        /// query gets a table built from the project's groups, and a layout whose stored connection
        /// string names an .xml file is bound to the matching table of the project's custom report
        /// data set.
        /// </summary>
        public static C1Report GetCustomReport(FlowProject flowProject, string reportFileName)
        {

            C1Report report = new C1Report();
            string defPath = Path.Combine(FlowContext.FlowReportsDirPath, reportFileName);
            // Example: "Roster.xml" loads the report named "Roster". Replace removes every ".xml"
            // in the name, not just a trailing one.
            report.Load(defPath, reportFileName.Replace(".xml", ""));


            // The mirror check reads the connection string as stored in the layout, so it must run
            // before that string is overwritten below. Only non-mirror reports call
            // PrepareForExport.
            bool isMirror = false;
            if (report.DataSource.ConnectionString != null && report.DataSource.ConnectionString.EndsWith(".xml"))
            {
                isMirror = true;
            }
            else
            {
                flowProject.PrepareForExport();
            }
            // A layout whose connection string mentions FlowMaster uses the master data context's
            // connection; every other layout uses the project database.
            if (report.DataSource.ConnectionString != null && report.DataSource.ConnectionString.Contains("FlowMaster"))
            {
                logger.Info("about to set connectionString for FlowMaster");
                report.DataSource.ConnectionString = flowProject.FlowMasterDataContext.Connection.ConnectionString;
            }
            else
            {
                logger.Info("about to set connectionString for project");
                report.DataSource.ConnectionString = flowProject.ConnectionString;
            }
            // The provider is set to ADO after the connection string, whatever the layout
            // specified.
            report.DataSource.DataProvider = C1.C1Report.DataProvider.ADO;
            logger.Info("Done with Connection string");
            
            logger.Info("RecordSource: "+report.DataSource.RecordSource);
            // This query prefix gets an in-memory table named Subject with one row per group
            // (Attribute1 as Class, Attribute2 as Teacher) plus the project's name, description
            // and short creation date, and the method returns early.
            if (report.DataSource.RecordSource != null && report.DataSource.RecordSource.StartsWith("select DISTINCT s.Class"))
            {
                DataTable dtable = new DataTable("Subject");

                dtable.Columns.Add("Class");
                dtable.Columns.Add("Teacher");
                dtable.Columns.Add("FlowProjectDesc");
                dtable.Columns.Add("FlowProjectName");
                dtable.Columns.Add("DateCreated");

                foreach (var psf in flowProject.GroupList)
                {
                    DataRow row = dtable.NewRow();
                    row["Class"] = psf.Attribute1;
                    row["Teacher"] = psf.Attribute2;
                    row["FlowProjectName"] = flowProject.FlowProjectName;
                    row["FlowProjectDesc"] = flowProject.FlowProjectDesc;
                    row["DateCreated"] = flowProject.DateCreated.ToShortDateString();
                    dtable.Rows.Add(row);
                }
                report.DataSource.Recordset = dtable;
                return report;
            }

            // An empty record source falls back to the Subject table.
            if (string.IsNullOrEmpty(report.DataSource.RecordSource))
            {
                logger.Info("RecordSource is null, setting it to subject");
                report.DataSource.RecordSource = "Subject";
            }
            else
            {
                logger.Info("RecordSource: " + report.DataSource.RecordSource);
            }
            if (isMirror)
            {
                var dataSet = flowProject.GetCustomReportDataSet(true);
                // For mirror layouts the record source names a table in the data set.
                // DataTableCollection returns null for a name it does not contain.
                report.DataSource.Recordset = dataSet.Tables[report.DataSource.RecordSource];
            }

            return report;
        }

        /// <summary>
        /// Writes the project's limited export data for the given images and packages to a CSV
        /// file: a header line of column names, then one line per row, with every field wrapped in
        /// double quotes.
        /// </summary>
        internal static void CreateImageMatchDataFile(FlowProject flowProject, string orderID, List<Subject> SubjectList, List<OrderPackage> CurrentOrderPackages, List<SubjectImagePlus> OrderSubjectImages, string exportFilePath, bool renderGreenscreen )
        {
			DataTable dtable = flowProject.GetLimitedExportData(OrderSubjectImages, CurrentOrderPackages, renderGreenscreen);
			DataColumn[] dcs  = new DataColumn[dtable.Columns.Count];
			dtable.Columns.CopyTo(dcs, 0);
			var sb = new System.Text.StringBuilder();

			var headerLine = string.Join(",", dcs.Select(c => "\"" + c.ColumnName +"\"").ToArray());

			sb.AppendLine(headerLine);
			foreach (DataRow row in dtable.Rows)
			{
			    // Each value goes through ToString, so a DBNull value becomes an empty quoted
			    // field.
			    var items = row.ItemArray.Select(i=>"\""+i.ToString()+"\"").ToArray();
			    var newLine = string.Join(",",items);

			    sb.AppendLine(newLine);
			}
			// Replaces any existing file at the path and writes with Encoding.Default.
			File.WriteAllText(exportFilePath, sb.ToString(), System.Text.Encoding.Default);
		}
	}
}
