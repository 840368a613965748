/*
 * Treats two ZipFileMapping entries as equal when their DestinationFileName values match, so
 * mappings to the same destination count as duplicates. With LINQ's Distinct, the first of them is
 * the one kept.
 */
using ICSharpCode.SharpZipLib.Core;
using System.Collections.Generic;

namespace Flow.Schema.LinqModel.DataContext
{
    public class ZipFileMappingComparer : IEqualityComparer<ZipFileMapping>
    {
        IEqualityComparer<ZipFileMapping> Members;

        public bool Equals(ZipFileMapping x, ZipFileMapping y)
        {
            if (x.DestinationFileName == y.DestinationFileName)
                return true;
            else
                return false;
        }

        public int GetHashCode(ZipFileMapping obj)
        {
            // A null mapping and a mapping with a null destination name both hash to 0.
            if (obj == null)
                return 0;
            else if (obj.DestinationFileName != null)
                return obj.DestinationFileName.GetHashCode();
            else
                return 0;
        }
    }
}
