using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace Flow.Lib
{
    /// <summary>
    /// Project archives (.paf) and other zip files, through SharpZipLib.
    /// </summary>
    public static class ZipUtility
    {
        /// <summary>
        /// Zips the folder's files (with its subfolders when recurse is true) into zipFilePath.
        /// </summary>
        public static void CreateArchive(string zipFilePath, string sourceDirPath, bool recurse)
        {
            new FastZip().CreateZip(zipFilePath, sourceDirPath, recurse, null);
        }

        /// <summary>
        /// Unpacks the archive into the folder. fileFilter (a SharpZipLib name filter, null for
        /// all) picks the entries; password is that of an encrypted archive, or null.
        /// </summary>
        public static void ExtractArchive(string zipFilePath, string targetDirPath, FastZip.Overwrite overwrite, string fileFilter, string password)
        {
            FastZip fastZip = new FastZip();
            if (!string.IsNullOrEmpty(password))
                fastZip.Password = password;
            fastZip.ExtractZip(zipFilePath, targetDirPath, overwrite, null, fileFilter, null, true);
        }

        /// <summary>
        /// The names of the files in the archive (as stored: paths inside it use '/').
        /// </summary>
        public static string[] GetArchiveFileList(string zipFilePath)
        {
            using (ZipFile zipFile = new ZipFile(zipFilePath))
            {
                return zipFile.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name).ToArray();
            }
        }
    }
}
