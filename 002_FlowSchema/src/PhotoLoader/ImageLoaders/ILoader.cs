/*
 * Contract that turns a source string into a Stream; implementations decide how.
 */
using System.IO;

namespace Flow.Schema.PhotoLoader.ImageLoaders
{
    internal interface ILoader
    {
        Stream Load(string source);
    }
}
