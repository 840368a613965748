using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using NLog;

namespace Flow.Lib.Preferences
{
    /// <summary>
    /// All preferences of the program, by section. The master database keeps them as one XML
    /// blob (its Serializations row "Preferences"): GetSerializationData writes it,
    /// GetPreferenceManager reads it back. Preferences the blob lacks keep their defaults.
    /// </summary>
    public class PreferenceManager
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(PreferenceManager));

        public PreferenceManager()
        {
            Application = new ApplicationPreferences();
            Capture = new CapturePreferences();
            Edit = new EditPreferences();
            Layout = new LayoutPreferences();
            Permissions = new PermissionsPreferences();
            Upload = new UploadPreferences();
            Orders = new OrdersPreferences();
        }

        public ApplicationPreferences Application { get; set; }
        public CapturePreferences Capture { get; set; }
        public EditPreferences Edit { get; set; }
        public LayoutPreferences Layout { get; set; }
        public PermissionsPreferences Permissions { get; set; }
        public UploadPreferences Upload { get; set; }
        public OrdersPreferences Orders { get; set; }

        /// <summary>
        /// The preferences as stored in the master database (UTF-8 XML).
        /// </summary>
        public Binary GetSerializationData()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    serializer.Serialize(writer, this);
                }
                return new Binary(stream.ToArray());
            }
        }

        /// <summary>
        /// Reads stored preferences; null when the data cannot be read.
        /// </summary>
        public static PreferenceManager GetPreferenceManager(Binary serializationData)
        {
            if (serializationData == null)
                return null;
            try
            {
                using (MemoryStream stream = new MemoryStream(serializationData.ToArray()))
                {
                    return (PreferenceManager)serializer.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                logger.Error("The stored preferences could not be read: " + e);
                return null;
            }
        }

        /// <summary>
        /// Overwrites preferences with those of a configuration data set (sent with an
        /// activation): a table is named after a section ("Application", "Upload.OnlineOrder"),
        /// its columns after preferences, and its first row holds the values. Names that match no
        /// preference are skipped.
        /// </summary>
        public void Load(DataSet configData)
        {
            foreach (DataTable table in configData.Tables)
            {
                if (table.Rows.Count == 0)
                    continue;
                object section = this;
                foreach (string name in table.TableName.Split('.'))
                {
                    PropertyInfo sectionProperty = section == null ? null : section.GetType().GetProperty(name);
                    section = sectionProperty == null ? null : sectionProperty.GetValue(section, null);
                }
                if (section == null || section == this)
                {
                    logger.Warn("Configuration table {0} matches no preference section", table.TableName);
                    continue;
                }
                DataRow row = table.Rows[0];
                foreach (DataColumn column in table.Columns)
                {
                    PropertyInfo property = section.GetType().GetProperty(column.ColumnName);
                    if (property == null || !property.CanWrite)
                    {
                        logger.Warn("Configuration value {0}.{1} matches no preference", table.TableName, column.ColumnName);
                        continue;
                    }
                    property.SetValue(section, ConvertValue(row[column], property.PropertyType), null);
                }
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            return TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.InvariantCulture, value.ToString());
        }
    }
}
