using System.IO;
using Flow.Lib.Persister;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// Reads and writes the activation file (Activation.dat in the common application data
    /// folder, or the one chosen at start-up).
    /// </summary>
    public class ActivationRepository
    {
        public ActivationRepository(string activationFilePath)
        {
            ActivationFilePath = activationFilePath;
        }

        public string ActivationFilePath { get; private set; }

        /// <summary>
        /// The stored activation; an empty one (nothing granted) when there is no file yet.
        /// </summary>
        public ActivationStore Load()
        {
            if (!File.Exists(ActivationFilePath))
                return new ActivationStore();
            return ObjectSerializer.FromXmlFile<ActivationStore>(ActivationFilePath);
        }

        public void Save(ActivationStore store)
        {
            ObjectSerializer.SerializeFile(ActivationFilePath, store);
        }
    }
}
