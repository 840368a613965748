// Stand-in for ICSharpCode.SharpZipLib.Core.ZipFileMapping, the one type the program uses that the
// SharpZipLib package does not have: a file to put into a zip archive and the name it gets there
// (the order upload pairs the archive's image names with the subjects' images by that name).
using System.IO;

namespace ICSharpCode.SharpZipLib.Core
{
    public class ZipFileMapping
    {
        /// <summary>The file goes into the archive under its own name.</summary>
        public ZipFileMapping(FileInfo sourceFile)
        {
            SourceFile = sourceFile;
            DestinationFileName = sourceFile.Name;
        }

        /// <summary>The file on disk.</summary>
        public FileInfo SourceFile { get; }

        /// <summary>The entry name in the archive.</summary>
        public string DestinationFileName { get; }
    }
}
