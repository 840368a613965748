/*
 * Wraps a FileInfo so that list controls show only its file name. A null FileInfo displays as an
 * empty string.
 */
using System.IO;

namespace Flow.Designer.Lib.Service
{
    public class DisplayableFile
    {
        public FileInfo FileInfo { get; set; }

        public DisplayableFile(FileInfo fi)
        {
            FileInfo = fi;
        }

        public override string ToString()
        {
            if (FileInfo != null)
                return FileInfo.Name;

            return "";
        }
    }
}
