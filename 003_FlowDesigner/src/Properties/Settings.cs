/*
 * Keeps the designer's output options as user-scoped values. Each property reads and writes one
 * named entry through the ApplicationSettingsBase indexer. Until the user saves another value,
 * each entry starts from the string in its DefaultSettingValue, converted to the property's type.
 */
using System.Configuration;

namespace Flow.Designer.Properties
{
    /// <summary>
    /// The designer's user settings: where and how single layout prints are written, and the
    /// running number of the next output file.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The one shared instance, built when the class is first used. Synchronized wraps it so
        /// that reads and writes from several threads go through a lock.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// 0 = printer, 1 = image file.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int OutputDestination
        {
            // The indexer returns object, so the cast needs the stored entry to be an int. The key
            // string has to match the property's name for its default attribute to apply.
            get { return (int)this["OutputDestination"]; }
            set { this["OutputDestination"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("jpg")]
        public string OutputImageFormat
        {
            get { return (string)this["OutputImageFormat"]; }
            set { this["OutputImageFormat"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("output")]
        public string OutputFolder
        {
            get { return (string)this["OutputFolder"]; }
            set { this["OutputFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public int OutputImageDpi
        {
            get { return (int)this["OutputImageDpi"]; }
            set { this["OutputImageDpi"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Layout")]
        public string OutputPrefix
        {
            get { return (string)this["OutputPrefix"]; }
            set { this["OutputPrefix"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public long OutputNdx
        {
            // Typed as long, so the default "1" is converted to and returned as a long, not an
            // int.
            get { return (long)this["OutputNdx"]; }
            set { this["OutputNdx"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public int OutputNdxDigits
        {
            get { return (int)this["OutputNdxDigits"]; }
            set { this["OutputNdxDigits"] = value; }
        }
    }
}
