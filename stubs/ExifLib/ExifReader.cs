// Stand-in for ExifLib's ExifReader: reads the EXIF tags of an image file through the
// MetadataExtractor package and hands them out as ExifLib typed them (ASCII -> string,
// rational -> double, or int[] { numerator, denominator } when asked for int[]; undefined -> byte[];
// several values -> an array). A tag is looked up in IFD0, then the EXIF sub-IFD, the GPS IFD and
// the interoperability IFD.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    public sealed class ExifReader : IDisposable
    {
        private readonly string _fileName;
        private readonly List<MetadataExtractor.Directory> _directories;

        public ExifReader(string fileName)
        {
            _fileName = fileName;
            IReadOnlyList<MetadataExtractor.Directory> all = ImageMetadataReader.ReadMetadata(fileName);
            _directories = new List<MetadataExtractor.Directory>();
            _directories.AddRange(all.OfType<ExifIfd0Directory>());
            _directories.AddRange(all.OfType<ExifSubIfdDirectory>());
            _directories.AddRange(all.OfType<GpsDirectory>());
            _directories.AddRange(all.OfType<ExifInteropDirectory>());
            if (_directories.Count == 0)
                throw new Exception("Unable to locate EXIF content");
            _thumbnail = all.OfType<ExifThumbnailDirectory>().FirstOrDefault();
        }

        private readonly ExifThumbnailDirectory _thumbnail;

        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            return GetTagValue((ushort)tag, out result);
        }

        /// <summary>
        /// False (and default(T)) when the file does not have the tag; an InvalidCastException when
        /// the tag's value is not a T.
        /// </summary>
        public bool GetTagValue<T>(ushort tagId, out T result)
        {
            MetadataExtractor.Directory directory = _directories.FirstOrDefault(d => d.ContainsTag(tagId));
            if (directory == null)
            {
                result = default(T);
                return false;
            }
            object value = directory.GetObject(tagId);
            if (typeof(T) == typeof(int[]) || typeof(T) == typeof(uint[]))
            {
                Rational[] fractions = value is Rational ? new[] { (Rational)value } : value as Rational[];
                if (fractions != null)
                {
                    object pair = typeof(T) == typeof(int[])
                        ? (object)new[] { (int)fractions[0].Numerator, (int)fractions[0].Denominator }
                        : new[] { (uint)fractions[0].Numerator, (uint)fractions[0].Denominator };
                    result = (T)pair;
                    return true;
                }
            }
            result = (T)ExifLibValue(value);
            return true;
        }

        /// <summary>The embedded JPEG thumbnail (IFD1), or null when there is none.</summary>
        public byte[] GetJpegThumbnailBytes()
        {
            if (_thumbnail == null)
                return null;
            int offset, length;
            if (!_thumbnail.TryGetInt32(ExifThumbnailDirectory.TagThumbnailOffset, out offset)
                || !_thumbnail.TryGetInt32(ExifThumbnailDirectory.TagThumbnailLength, out length))
                return null;
            byte[] file = File.ReadAllBytes(_fileName);
            // The offset counts from the TIFF header inside the APP1 "Exif" segment, or from the file start.
            foreach (int start in new[] { offset, TiffHeader(file) + offset })
                if (start >= 0 && start + length <= file.Length && length > 2 && file[start] == 0xFF && file[start + 1] == 0xD8)
                {
                    var bytes = new byte[length];
                    Array.Copy(file, start, bytes, 0, length);
                    return bytes;
                }
            return null;
        }

        public void Dispose()
        {
        }

        private static int TiffHeader(byte[] file)
        {
            for (int i = 0; i + 6 < file.Length && i < 65536; i++)
                if (file[i] == 'E' && file[i + 1] == 'x' && file[i + 2] == 'i' && file[i + 3] == 'f' && file[i + 4] == 0 && file[i + 5] == 0)
                    return i + 6;
            return -1;
        }

        private static object ExifLibValue(object value)
        {
            if (value is StringValue)
                return TrimAtNul(((StringValue)value).ToString());
            if (value is StringValue[])
                return string.Join(" ", ((StringValue[])value).Select(s => TrimAtNul(s.ToString())));
            if (value is Rational)
                return ((Rational)value).ToDouble();
            var fractions = value as Rational[];
            if (fractions != null)
                return fractions.Select(f => f.ToDouble()).ToArray();
            var text = value as string;
            if (text != null)
                return TrimAtNul(text);
            return value;
        }

        private static string TrimAtNul(string s)
        {
            int nul = s.IndexOf('\0');
            return nul >= 0 ? s.Substring(0, nul) : s;
        }
    }
}
