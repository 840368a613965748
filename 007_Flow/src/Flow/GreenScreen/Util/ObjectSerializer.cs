using System.IO;
using System.Xml.Serialization;

namespace Flow.GreenScreen.Util
{
    /// <summary>
    /// XML job files for the outside renderer. Internal: the assemblies above this one serialize
    /// through Flow.Lib.Persister.ObjectSerializer, which this assembly cannot reference.
    /// </summary>
    internal static class ObjectSerializer
    {
        public static void SerializeFile(object obj, string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
        }
    }
}
