using System.IO;
using Flow.Lib.Persister;

namespace Flow.Lib
{
    /// <summary>
    /// Keeps one settings object per type (the application's folders, the designer's state) as
    /// an XML file named after the type in the config folder.
    /// </summary>
    public class ConfigRepository
    {
        public virtual T Load<T>() where T : new()
        {
            string filePath = GetFilePath(typeof(T).Name);
            if (!File.Exists(filePath))
                return new T();
            return ObjectSerializer.FromXmlFile<T>(filePath);
        }

        public virtual void Save<T>(T config)
        {
            ObjectSerializer.SerializeFile(GetFilePath(typeof(T).Name), config);
        }

        private static string GetFilePath(string typeName)
        {
            return Path.Combine(FlowContext.FlowConfigDirPath, typeName + ".xml");
        }
    }
}
