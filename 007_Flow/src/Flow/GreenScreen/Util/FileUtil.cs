using System;
using System.IO;
using RenteLin.Logging;

namespace Flow.GreenScreen.Util
{
    public static class FileUtil
    {
        /// <summary>
        /// Deletes the file if it is there; a file that cannot be deleted is logged and left.
        /// </summary>
        public static void SafeDeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                PlLog.Logger.Error("Could not delete " + path + ": " + ex.Message);
            }
        }
    }
}
