using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using JalriDex.Util;

namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// Panel data of the DRAROTIX variant, which also offers the backgrounds to composite over.
    /// </summary>
    public class DRAROTIXPanelData : PanelData
    {
        public DRAROTIXPanelData()
        {
            Backgrounds = new ObservableCollection<FileInfo>();
        }

        public ObservableCollection<FileInfo> Backgrounds { get; private set; }

        /// <summary>
        /// Every .jpg, then every .png, under DRAROTIXSettings.BackgroundFolder (the host sets it to
        /// its backgrounds folder); a missing folder gives an empty list.
        /// </summary>
        public void LoadBackgrounds()
        {
            Backgrounds.Clear();
            string folder = DRAROTIXSettings.Instance.BackgroundFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            DirectoryInfo directory = new DirectoryInfo(folder);
            foreach (FileInfo file in directory.GetFiles("*.jpg", SearchOption.AllDirectories).Concat(directory.GetFiles("*.png", SearchOption.AllDirectories)))
            {
                if (!Backgrounds.Any(b => b.FullName == file.FullName))
                    Backgrounds.Add(file);
            }
        }
    }
}
