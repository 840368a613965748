using System;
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
        /// all) picks the entries; password is that of an encrypted archive, or null, or several
        /// separated by ",," (as FlowEncryptPassword holds them), tried in turn.
        /// </summary>
        public static void ExtractArchive(string zipFilePath, string targetDirPath, FastZip.Overwrite overwrite, string fileFilter, string password)
        {
            FastZip fastZip = new FastZip();
            string[] passwords = (password ?? "").Split(new[] { ",," }, StringSplitOptions.None);
            for (int i = 0; ; i++)
            {
                fastZip.Password = passwords[i];
                try
                {
                    fastZip.ExtractZip(zipFilePath, targetDirPath, overwrite, null, fileFilter, null, true);
                    return;
                }
                catch (Exception) when (i < passwords.Length - 1)
                {
                }
            }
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
