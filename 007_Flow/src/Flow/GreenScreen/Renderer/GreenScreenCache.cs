using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Util;

namespace Flow.GreenScreen.Renderer
{
    /// <summary>
    /// Rendered composites are kept in PLCache\GreenScreen beside the images. Each render has a key
    /// file (render path + ".gskey") naming what it was made from: foreground, orientation,
    /// background and settings, with the two files' times. The drop-out (transparent foreground) of
    /// an image is kept there as &lt;image name&gt;.png, and each composite gets a .png sibling holding
    /// that drop-out. Every file starts with the image's name, which is how Subject.ClearGSCache
    /// finds them.
    /// </summary>
    public static class GreenScreenCache
    {
        public static string GetCacheDirectory(string imagePath)
        {
            return Path.Combine(Path.GetDirectoryName(imagePath), "PLCache", "GreenScreen");
        }

        public static void Initialize(string imagePath)
        {
            Directory.CreateDirectory(GetCacheDirectory(imagePath));
        }

        /// <summary>
        /// Where the drop-out of a foreground is kept; null when its cache folder has not been made
        /// (Initialize), so nothing is cached beside images outside a project.
        /// </summary>
        internal static string GetDropoutPath(string foregroundPath)
        {
            if (string.IsNullOrEmpty(foregroundPath))
                return null;
            string directory = GetCacheDirectory(foregroundPath);
            if (!Directory.Exists(directory))
                return null;
            return Path.Combine(directory, Path.GetFileNameWithoutExtension(foregroundPath) + ".png");
        }

        static string GetKeyPath(GreenScreenCacheData data)
        {
            return data.RenderPath + ".gskey";
        }

        static string GetPngPath(string renderPath)
        {
            return Path.ChangeExtension(renderPath, ".png");
        }

        static string GetKey(GreenScreenCacheData data)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(data.ForegroundPath);
            sb.AppendLine(File.GetLastWriteTimeUtc(data.ForegroundPath).Ticks.ToString());
            sb.AppendLine(data.Orientation.ToString());
            sb.AppendLine(data.BackgroundPath);
            sb.AppendLine(string.IsNullOrEmpty(data.BackgroundPath) ? "" : File.GetLastWriteTimeUtc(data.BackgroundPath).Ticks.ToString());
            sb.AppendLine(data.GreenScreenSettings ?? "");
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
            }
        }

        /// <summary>
        /// True when the render is there and was stored for the same foreground, orientation,
        /// background and settings. A render stored for anything else is out of date: it is deleted,
        /// together with its drop-out, so that the next render starts afresh.
        /// </summary>
        public static bool CachedImageRenderExists(GreenScreenCacheData data)
        {
            string keyPath = GetKeyPath(data);
            if (!File.Exists(keyPath))
                return false;
            if (File.Exists(data.RenderPath) && File.ReadAllText(keyPath) == GetKey(data))
                return true;

            FileUtil.SafeDeleteFile(data.RenderPath);
            FileUtil.SafeDeleteFile(GetPngPath(data.RenderPath));
            FileUtil.SafeDeleteFile(GetDropoutPath(data.ForegroundPath));
            FileUtil.SafeDeleteFile(keyPath);
            return false;
        }

        /// <summary>
        /// Records the render just written and puts the transparent foreground beside it as .png:
        /// the drop-out, or for a PNG foreground without settings the PNG itself.
        /// </summary>
        public static void StoreCachedImageRender(GreenScreenCacheData data)
        {
            File.WriteAllText(GetKeyPath(data), GetKey(data));

            string png = GetPngPath(data.RenderPath);
            string source = !string.IsNullOrEmpty(data.GreenScreenSettings) ? GetDropoutPath(data.ForegroundPath)
                : (data.ForegroundPath.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? data.ForegroundPath : null);
            if (source != null && File.Exists(source) && !string.Equals(Path.GetFullPath(source), Path.GetFullPath(png), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(source, png, true);
            }
        }
    }
}
