using System;
using System.IO;
using System.Reflection;
using NLog;

namespace Flow.Lib
{
    /// <summary>
    /// The program's folders and files. The per-user data lives under the user's application data
    /// folder (Flow), the machine-wide files (activation, start-up flags) under the common
    /// application data folder (Flow), and the database templates that come with the install in
    /// the Database folder beside the program. A data folder is created the first time it is
    /// asked for.
    /// </summary>
    public static class FlowContext
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The roots the folders are built on; tests point them elsewhere.
        /// </summary>
        internal static string AppDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        internal static string CommonAppDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        internal static string InstallRoot = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Set by the program's options; new, not yet finished features show only while it is on.
        /// </summary>
        public static bool ShowNewFeatures { get; set; }

        #region Folders

        public static string FlowAppDataDirPath
        {
            get { return InitDir(Path.Combine(AppDataRoot, "Flow")); }
        }

        public static string FlowCommonAppDataDirPath
        {
            get { return InitDir(Path.Combine(CommonAppDataRoot, "Flow")); }
        }

        /// <summary>
        /// Holds the master database (FlowMaster.sdf), the project template database and the
        /// saved settings.
        /// </summary>
        public static string FlowConfigDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Config"); }
        }

        /// <summary>
        /// The databases that come with the install; a "New" subfolder holds replacements left by
        /// an update. Not created here: it belongs to the install.
        /// </summary>
        public static string FlowDbInstallDirPath
        {
            get { return Path.Combine(InstallRoot, "Database"); }
        }

        public static string FlowTempDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Temp"); }
        }

        public static string FlowServerTempDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "ServerTemp"); }
        }

        public static string FlowLayoutsDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Layouts"); }
        }

        public static string FlowGraphicsDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Graphics"); }
        }

        public static string FlowHotFolderDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "HotFolder"); }
        }

        public static string FlowReportsDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Reports"); }
        }

        public static string FlowOutputDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Output"); }
        }

        public static string FlowBackgroundsDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "Backgrounds"); }
        }

        public static string FlowProductCatalogsDirPath
        {
            get { return CombineDir(FlowAppDataDirPath, "ProductCatalogs"); }
        }

        #endregion

        #region Database files

        /// <summary>
        /// The master database as installed; FlowController copies it to the config folder when
        /// there is none there yet.
        /// </summary>
        public static string FlowMasterInstallFilePath
        {
            get { return Path.Combine(FlowDbInstallDirPath, "FlowMaster.sdf"); }
        }

        /// <summary>
        /// The template every new project database is copied from.
        /// </summary>
        public static string FlowProjectTemplateFilePath
        {
            get { return Path.Combine(FlowConfigDirPath, "FlowProjectTemplate.sdf"); }
        }

        public static string FlowProjectTemplateInstallFilePath
        {
            get { return Path.Combine(FlowDbInstallDirPath, "FlowProjectTemplate.sdf"); }
        }

        #endregion

        #region Version

        /// <summary>
        /// The program's version, e.g. "4.2.0.17": that of the started program, or of this
        /// library when no program started the process (the installer, tests).
        /// </summary>
        public static string GetFlowVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(FlowContext).Assembly;
            return assembly.GetName().Version.ToString();
        }

        public static string FlowVersion
        {
            get { return GetFlowVersion(); }
        }

        #endregion

        #region Paths

        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// Combines the two and creates the folder if it does not exist.
        /// </summary>
        public static string CombineDir(string path1, string path2)
        {
            return InitDir(Path.Combine(path1, path2));
        }

        /// <summary>
        /// Returns the folder, created if it does not exist yet.
        /// </summary>
        public static string InitDir(string dirPath)
        {
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);
            return dirPath;
        }

        /// <summary>
        /// A new, empty folder of that name in the temp folder; an old one of the name is removed.
        /// </summary>
        public static string MakeTempSubDirectory(string name)
        {
            string dirPath = Path.Combine(FlowTempDirPath, name);
            if (Directory.Exists(dirPath))
                Directory.Delete(dirPath, true);
            return InitDir(dirPath);
        }

        /// <summary>
        /// Deletes what the temp folder holds. Files still in use are left, and logged.
        /// </summary>
        public static void ClearTempDirectory()
        {
            DirectoryInfo tempDir = new DirectoryInfo(FlowTempDirPath);
            foreach (FileInfo file in tempDir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception e)
                {
                    logger.Warn("Could not delete temp file {0}: {1}", file.FullName, e.Message);
                }
            }
            foreach (DirectoryInfo dir in tempDir.GetDirectories())
            {
                try
                {
                    dir.Delete(true);
                }
                catch (Exception e)
                {
                    logger.Warn("Could not delete temp folder {0}: {1}", dir.FullName, e.Message);
                }
            }
        }

        #endregion
    }
}
