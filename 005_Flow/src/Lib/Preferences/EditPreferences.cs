/*
 * Holds image editing settings: the background and overlay folders, the date range and index of
 * the image filter, the flags for creating looks, and the premium background price. The price is
 * kept as the text the user entered, and a number is derived from it on each read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace Flow.Lib.Preferences
{
    public class EditPreferences
    {
        public EditPreferences()
        {
            BackgroundsDirectory = FlowContext.FlowBackgroundsDirPath;
            OverlaysDirectory = FlowContext.CombineDir(FlowContext.FlowAppDataDirPath, "Overlays");
            // Both ends of the filter range start at today's date, with the time set to midnight.
            ImageFilterBeginDate = DateTime.Today;
            ImageFilterEndDate = DateTime.Today;
        }

        public string BackgroundsDirectory { get; set; }
        public string OverlaysDirectory { get; set; }
        public string CurrentAdjustImageOverlay { get; set; }
        public string CurrentAdjustHorizontalImageOverlay { get; set; }
        public string ExternalEditorPath { get; set; }

        public DateTime ImageFilterBeginDate { get; set; }
        public DateTime ImageFilterEndDate { get; set; }
        public int ImageFilterIndex { get; set; }

        public bool CreateLooks_OneSubject { get; set; }
        public bool CreateLooks_ForceNewPrimary { get; set; }

        /// <summary>
        /// Price of a premium green screen background as entered, e.g. "5.00".
        /// </summary>
        public string PremiumBackgroundPrice { get; set; }

        /// <summary>
        /// PremiumBackgroundPrice as a number; 0 when it is empty or not a number.
        /// </summary>
        [XmlIgnore]
        public decimal PremiumBackgroundPriceDecimal
        {
            get
            {
                decimal price;
                // With the invariant culture, the decimal point is always '.', so "5.00" reads as
                // 5 on a machine of any culture. NumberStyles.Number also accepts a leading sign,
                // surrounding spaces and thousands commas, so " 1,250.50 " gives 1250.50. A null
                // value fails TryParse.
                if (decimal.TryParse(PremiumBackgroundPrice, NumberStyles.Number, CultureInfo.InvariantCulture, out price))
                    return price;
                return 0;
            }
        }
    }
}
