/*
 * Each chained check only records a failure, and only Validate throws, naming the first missing
 * folder in call order; if no check failed, Validate does nothing.
 */
using System.Collections.Generic;
using System.IO;

namespace Flow.Lib.AsyncWorker
{
    /// <summary>
    /// Collects checks and throws on the first that fails: new Validator().DirectoryExists(dir).Validate().
    /// </summary>
    public class Validator
    {
        private readonly List<string> _missingDirectories = new List<string>();

        public Validator DirectoryExists(string dirPath)
        {
            // A null or empty path counts as missing, so the message can end with an empty folder
            // name.
            if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
                _missingDirectories.Add(dirPath);
            return this;
        }

        public void Validate()
        {
            if (_missingDirectories.Count > 0)
                throw new DirectoryNotFoundException("The folder does not exist: " + _missingDirectories[0]);
        }
    }
}
