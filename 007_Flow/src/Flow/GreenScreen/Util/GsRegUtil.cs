using System;
using Microsoft.Win32;

namespace Flow.GreenScreen.Util
{
    /// <summary>
    /// Reads the green-screen settings (DRAROTIXSettings) from the current user's registry key
    /// Software\Flow\GreenScreen; a missing key or value, or one of the wrong kind, gives the
    /// default.
    /// </summary>
    public static class GsRegUtil
    {
        public const string KeyPath = @"Software\Flow\GreenScreen";

        static object GetValue(string name)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    return key == null ? null : key.GetValue(name);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetStrValue(string name)
        {
            return GetStrValue(name, null);
        }

        public static string GetStrValue(string name, string defaultValue)
        {
            object value = GetValue(name);
            return value == null ? defaultValue : value.ToString();
        }

        public static int GetIntValue(string name, int defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value;
            int parsed;
            return value != null && int.TryParse(value.ToString(), out parsed) ? parsed : defaultValue;
        }

        /// <summary>
        /// A DWORD counts as true when it is not 0; a string when it reads "true" or "1".
        /// </summary>
        public static bool GetBoolValue(string name, bool defaultValue)
        {
            object value = GetValue(name);
            if (value is int)
                return (int)value != 0;
            if (value == null)
                return defaultValue;
            string text = value.ToString().Trim();
            bool parsed;
            if (bool.TryParse(text, out parsed))
                return parsed;
            return text == "1" ? true : (text == "0" ? false : defaultValue);
        }
    }
}
