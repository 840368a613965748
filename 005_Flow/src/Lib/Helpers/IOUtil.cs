using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flow.Lib.Helpers
{
    /// <summary>
    /// File and folder operations the projects' import, export and merge use.
    /// </summary>
    public static class IOUtil
    {
        public static void CreateDirectory(string dirPath)
        {
            CreateDirectory(dirPath, true);
        }

        /// <summary>
        /// Creates the folder (and its parents); a folder that exists already is an error unless
        /// allowExisting is true.
        /// </summary>
        public static void CreateDirectory(string dirPath, bool allowExisting)
        {
            if (Directory.Exists(dirPath))
            {
                if (!allowExisting)
                    throw new IOException("The folder exists already: " + dirPath);
                return;
            }
            Directory.CreateDirectory(dirPath);
        }

        /// <summary>
        /// The full paths of all files in the folder and its subfolders.
        /// </summary>
        public static List<string> DirSearch(string dirPath)
        {
            return Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// Total bytes of the files in the folder and its subfolders.
        /// </summary>
        public static ulong GetDirectorySize(string dirPath)
        {
            ulong size = 0;
            foreach (string file in Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories))
                size += (ulong)new FileInfo(file).Length;
            return size;
        }

        /// <summary>
        /// Bytes the current user may still write on the drive that holds the path.
        /// </summary>
        public static ulong DriveFreeBytesAvailable(string path)
        {
            string root = Path.GetPathRoot(Path.GetFullPath(path));
            // The drive of the longest mount point that holds the path (one drive letter on
            // Windows; nested mounts elsewhere).
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => Path.GetFullPath(path).StartsWith(d.Name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.Name.Length)
                .FirstOrDefault() ?? new DriveInfo(root);
            return (ulong)drive.AvailableFreeSpace;
        }

        /// <summary>
        /// True when another process holds the file open (it cannot be opened exclusively).
        /// </summary>
        public static bool IsFileInUse(string filePath)
        {
            try
            {
                using (new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static void CopyFile(string sourceFilePath, string destFilePath)
        {
            File.Copy(sourceFilePath, destFilePath, true);
        }

        /// <summary>
        /// Copies the file, then removes the original (so it works across drives). A failure to
        /// remove the original is thrown after the copy is made.
        /// </summary>
        public static void MoveFile(string sourceFilePath, string destFilePath)
        {
            File.Copy(sourceFilePath, destFilePath, true);
            File.Delete(sourceFilePath);
        }

        /// <summary>
        /// Copies the files directly in the folder, not its subfolders; existing files are
        /// overwritten.
        /// </summary>
        public static void CopyDirectory(string sourceDirPath, string destDirPath)
        {
            Directory.CreateDirectory(destDirPath);
            foreach (string file in Directory.GetFiles(sourceDirPath))
                File.Copy(file, Path.Combine(destDirPath, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Copies the folder with its subfolders, leaving out subfolders whose name is in
        /// excludeDirectories (at any depth, case ignored); existing files are overwritten.
        /// </summary>
        public static void CopyDirectoryRecursive(string sourceDirPath, string destDirPath, List<string> excludeDirectories)
        {
            CopyDirectory(sourceDirPath, destDirPath);
            foreach (string dir in Directory.GetDirectories(sourceDirPath))
            {
                string name = Path.GetFileName(dir);
                if (excludeDirectories.Any(e => String.Equals(e, name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                CopyDirectoryRecursive(dir, Path.Combine(destDirPath, name), excludeDirectories);
            }
        }

        /// <summary>
        /// Copies the files directly in the folder. A file whose name exists in the destination is
        /// overwritten, or, when renameExisting is true, copied under a new name with the suffix
        /// put before the extension ("a.jpg" -> "a_A.jpg", again until the name is free).
        /// Returns the renamed files: old file name -> new file name.
        /// </summary>
        public static Dictionary<string, string> CopyFiles(string sourceDirPath, string destDirPath, bool renameExisting, string suffix)
        {
            Dictionary<string, string> renamedFiles = new Dictionary<string, string>();
            Directory.CreateDirectory(destDirPath);
            foreach (string file in Directory.GetFiles(sourceDirPath))
            {
                string fileName = Path.GetFileName(file);
                string destFileName = fileName;
                if (renameExisting)
                {
                    while (File.Exists(Path.Combine(destDirPath, destFileName)))
                        destFileName = Path.GetFileNameWithoutExtension(destFileName) + suffix + Path.GetExtension(destFileName);
                    if (destFileName != fileName)
                        renamedFiles[fileName] = destFileName;
                }
                File.Copy(file, Path.Combine(destDirPath, destFileName), true);
            }
            return renamedFiles;
        }
    }
}
