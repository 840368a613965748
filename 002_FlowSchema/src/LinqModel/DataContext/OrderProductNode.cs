/*
 * Adds behaviour to the order product node entity beyond its mapped columns: tooltip text, a type
 * label, export to an XML Node element, a partial copy and an image file name. GetNodeXElement
 * reads NordaTiaProductNodeType through NordaTiaProductNodeTypeText to decide which attributes get
 * real values. For image nodes it takes crop values and file names from the linked SubjectImage,
 * not from this node's own crop columns.
 */
using Flow.Lib.Helpers;
using System;
using System.Xml.Linq;

namespace Flow.Schema.LinqModel.DataContext
{
    public partial class OrderProductNode
    {
        /// <summary>
        /// The generated SendPropertyChanging in the other part of this class reuses this one
        /// instance, so change notifications allocate no new args.
        /// </summary>
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

        internal Guid OrderProductGuid { get; set; }

        internal Guid SubjectImageGuid { get; set; }

        public string tooltip
        {
			get
			{
				// Reads SubjectImage without a null check, so a linked image is required. The crop
				// values come from this node's own columns and are joined with the literal XML
				// line-feed reference &#x0a;.
				return this.SubjectImage.ImageFileName + " &#x0a; CropW:" + CropW.ToString() + " &#x0a; CropH:" + CropH.ToString()
					 + " &#x0a; CropT:" + CropT.ToString() + " &#x0a; CropL:" + CropL.ToString();
            }
        }

        public string NordaTiaProductNodeResourceURL { get; set; }

        public string NordaTiaProductNodeTypeText
		{
			get
			{
				// 1, 2 and 3 map to image, text and hidden. Any other value, including 0, gives
				// none.
				switch (this.NordaTiaProductNodeType)
				{
					case 1:
						return "image";

					case 2:
						return "text";

					case 3:
						return "hidden";

					default:
						return "none";
				}
			}
		}

		internal XElement GetNodeXElement(bool renderGreenScreen, bool useOriginalFileNames)
		{
            XElement retVal;

            retVal = new XElement("Node");
            // These two attributes come first for every node. Each branch below then adds the same
            // nine attributes in the same order.
            retVal.AddNewXAttribute("nodeFK", NordaTiaProductNodePk.ZeroPad(8));
            retVal.AddNewXAttribute("node-ref", NordaTiaProductNodeResourceURL);

            switch (this.NordaTiaProductNodeType)
            {
                case 1:
                    // This writes back to the linked SubjectImage: a negative or NaN CropH becomes
                    // 0 before it is read, so the export changes that entity.
                    if ((this.SubjectImage != null) && ((this.SubjectImage.CropH < 0) || (double.IsNaN(this.SubjectImage.CropH))))
                    {
                        this.SubjectImage.CropH = 0;
                    }
                    if (renderGreenScreen)
                    {
                        retVal.AddNewXAttribute("imageFileName", (this.SubjectImage == null) ? "" :
                               this.SubjectImage.GetDp2FileName(this.OrderProduct.GreenScreenBackground,
                                                                useOriginalFileNames, renderGreenScreen));
                    }
                    else
                    {
                        retVal.AddNewXAttribute("imageFileName", (this.SubjectImage == null) ? "" :
                                                                this.SubjectImage.Dp2FileName(useOriginalFileNames));
                    }
                    retVal.AddNewXAttribute("type", this.NordaTiaProductNodeTypeText);
                    retVal.AddNewXAttribute("title", "");
                    retVal.AddNewXAttribute("imageSourcePath", "");
                    // The fraction is turned into a percentage and rounded to five decimals by
                    // formatting with N5 and parsing back in the current culture. For example,
                    // CropL 0.123456789 gives 12.34568.
                    double cL = (this.SubjectImage == null) ? 0 : double.Parse((this.SubjectImage.CropL * 100).ToString("N5"));
                    double cT = (this.SubjectImage == null) ? 0 : double.Parse((this.SubjectImage.CropT * 100).ToString("N5"));
                    double cW = (this.SubjectImage == null) ? 0 : double.Parse((this.SubjectImage.CropW * 100).ToString("N5"));
                    double cH = (this.SubjectImage == null) ? 0 : double.Parse((this.SubjectImage.CropH * 100).ToString("N5"));

                    // cropX and cropY give the centre of the crop box, not its corner. For
                    // example, CropL 0.1 and CropW 0.5 give 10 + 50 / 2 = 35.
                    retVal.AddNewXAttribute("cropX", cL + (cW / 2));
                    retVal.AddNewXAttribute("cropY", cT + (cH / 2));
                    retVal.AddNewXAttribute("cropWidth", cW);
                    retVal.AddNewXAttribute("cropHeight", cH);
                    if (this.SubjectImage != null)
                        retVal.AddNewXAttribute("orientation", this.SubjectImage.Orientation);
                    else
                        retVal.AddNewXAttribute("orientation", "");
                    break;

                case 2:
                    retVal.AddNewXAttribute("imageFileName", "");
                    retVal.AddNewXAttribute("type", this.NordaTiaProductNodeTypeText);
                    retVal.AddNewXAttribute("title", this.NodeText);
                    retVal.AddNewXAttribute("imageSourcePath", "");
                    retVal.AddNewXAttribute("cropX", "");
                    retVal.AddNewXAttribute("cropY", "");
                    retVal.AddNewXAttribute("cropWidth", "");
                    retVal.AddNewXAttribute("cropHeight", "");
                    retVal.AddNewXAttribute("orientation", "");
                    break;

                // Type 3 (hidden) and unknown types end up here. They differ from text nodes only
                // in the type label and the empty title.
                default:
                    retVal.AddNewXAttribute("imageFileName", "");
                    retVal.AddNewXAttribute("type", this.NordaTiaProductNodeTypeText);
                    retVal.AddNewXAttribute("title", "");
                    retVal.AddNewXAttribute("imageSourcePath", "");
                    retVal.AddNewXAttribute("cropX", "");
                    retVal.AddNewXAttribute("cropY", "");
                    retVal.AddNewXAttribute("cropWidth", "");
                    retVal.AddNewXAttribute("cropHeight", "");
                    retVal.AddNewXAttribute("orientation", "");
                    break;
            }

            return retVal;
		}

		#region Clone Methods

		/// <summary>
		/// Purpose: To build new OrderProductNode Records when a subject is incrementing.
		/// </summary>
		internal OrderProductNode Clone()
		{
			var retVal = new OrderProductNode();

			retVal.NodeText = this.NodeText;
			retVal.NordaTiaProductNodePk = this.NordaTiaProductNodePk;
			retVal.NordaTiaProductNodeType = this.NordaTiaProductNodeType;
			retVal.NordaTiaProductNodeResourceURL = this.NordaTiaProductNodeResourceURL;

			// The image link goes into MergeSubjectImageID, not SubjectImageID. The copy therefore
			// has no SubjectImage, its crop columns stay 0, and it gets no IDs and no
			// OrderProduct.
			if (this.NordaTiaProductNodeType == 1)
			{
				if (this.SubjectImageID.HasValue)
				{
					retVal.MergeSubjectImageID = (int)this.SubjectImageID;
				}
			}

			return retVal;
		}

		internal int? MergeSubjectImageID { get; private set; }

        #endregion Clone Methods

        public string UniqueNodeImageName
        {
            get
            {
                // OrderProductNodeID is generated by the database and synced on insert, so it is 0
                // before saving. For example, ticket ABC gives ABC_0.jpg before saving and
                // ABC_42.jpg after insert as ID 42.
                return this.OrderProduct.OrderPackage.SubjectOrder.Subject.TicketCode + "_" + this.OrderProductNodeID.ToString() + ".jpg";
            }
        }
    }
}
