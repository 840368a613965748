using System;
using System.Diagnostics;
using System.IO;

namespace Flow.GreenScreen.Util
{
    public static class ProcessUtil
    {
        /// <summary>
        /// The full path of a program beside this application or on the PATH; null when there is
        /// none.
        /// </summary>
        public static string GetExePath(string exeName)
        {
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            if (File.Exists(local))
                return local;
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                try
                {
                    string candidate = Path.Combine(dir.Trim('"'), exeName);
                    if (File.Exists(candidate))
                        return candidate;
                }
                catch (ArgumentException)
                {
                    // a PATH entry with characters a path may not hold
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the program without a window; with waitForExit, returns once it has ended.
        /// </summary>
        public static void RunProcess(string exePath, string arguments, bool waitForExit)
        {
            ProcessStartInfo info = new ProcessStartInfo(exePath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(info))
            {
                if (waitForExit)
                    process.WaitForExit();
            }
        }
    }
}
