/*
 * Builds paths for rendered images. Numbered names are a prefix plus a zero-padded counter stored
 * in the application Settings, and the counter is saved after each increment, so numbering
 * continues across runs. GetNextOutputFilename keeps trying numbered names until one does not
 * exist. BuildOutputFilename creates the target folder if it is missing.
 */
using Flow.Designer.Lib.ProjectRepository;
using StructureMap;
using Flow.Designer.Model.Settings;
using System.Windows.Controls;
using System.IO;
using Flow.Designer.Properties;

namespace Flow.Designer.Lib.Service
{
    public class LayoutSaveImageService
    {
        private Settings DesignerSettings { get; set; }
        public Schema.LinqModel.DataContext.FlowMasterDataContext FlowMasterDataContext { get; set; }

        public LayoutSaveImageService()
        {
            DesignerSettings = Settings.Default;
        }

        /// <summary>
        /// The counter advances on every try, including the one that is finally returned, so the
        /// next call never reuses this index. A non-empty fileNameText is returned after one try,
        /// even if that file already exists.
        /// </summary>
        public string GetNextOutputFilename(string currentImageDestination,string fileNameText) {
            string retVal = "";
            do {
                retVal = BuildOutputFilename(currentImageDestination, fileNameText);
                IncrementNextOutputFilename();
            } while (fileNameText.Length < 1 && File.Exists(retVal));

            return retVal;
        }
        public string BuildOutputFilename(string currentImageDestination, string fileNameText) {
            
            ObjectFactory.GetInstance<PrintSettingsRepository>().Load(FlowMasterDataContext);
            string retVal = "";

            if (fileNameText.Length < 1) {
                retVal = BuildOutputFilename(currentImageDestination, DesignerSettings.OutputPrefix, DesignerSettings.OutputNdx,
                                         DesignerSettings.OutputNdxDigits, ".jpg");
            } else {
               retVal = System.IO.Path.Combine(currentImageDestination, fileNameText);
            }

            // The folder is created when missing, so every returned path points into an existing
            // directory.
            if (    !(new FileInfo(retVal).Directory.Exists) )
                { new FileInfo(retVal).Directory.Create(); }

            return retVal;
        }
        public string BuildOutputFilename(string folder, string prefix, long ndx, int digits, string ext)
        {
            // A prefix of "img", an index of 7 and 4 digits give "img0007.jpg". With 0 digits the
            // format string is empty and the index prints plainly, as "7".
            string file = prefix + ndx.ToString(new string('0', digits)) + ext;
            
            return Path.Combine(folder, file);
        }
        public void IncrementNextOutputFilename() {
           // Saved immediately, so a crash mid-batch does not reuse numbers that were already
           // handed out.
           DesignerSettings.OutputNdx = DesignerSettings.OutputNdx + 1;
           DesignerSettings.Save();
        }
    }
}
