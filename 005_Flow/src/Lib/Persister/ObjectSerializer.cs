/*
 * Turns objects into XML text or XML files and back again, using XmlSerializer. The writing
 * methods build the serializer from the object's runtime type, and the reading methods build it
 * from the type argument T. Each call creates its own serializer and its own reader or writer, and
 * disposes the reader or writer before returning, so calls share no state.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Flow.Lib.Persister
{
    /// <summary>
    /// Reads and writes objects as XML (XmlSerializer): layouts, saved settings, messages to the
    /// web services.
    /// </summary>
    public static class ObjectSerializer
    {
        public static string ToXmlString(object obj)
        {
            // obj.GetType() is called before anything is written, so a null obj throws
            // NullReferenceException here.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static string SerializeString(object obj)
        {
            return ToXmlString(obj);
        }

        public static T FromXmlString<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The cast to T throws InvalidCastException if the XML's root reads back as a type not
            // assignable to T.
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes the object to the file (UTF-8), replacing it.
        /// </summary>
        public static void SerializeFile(string filePath, object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                serializer.Serialize(writer, obj);
            }
        }

        public static T FromXmlFile<T>(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(filePath))
            {
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
