using System.IO;
using System.Linq;

namespace Flow.View.Project
{
	public static class StreamReaderExtension
	{
		/// <summary>
		/// Reads one CSV record: a line, and the lines after it while a quoted value is still open
		/// (a quoted value may hold line breaks). Null at the end of the stream.
		/// </summary>
		public static string ReadEntry(this StreamReader reader)
		{
			string entry = reader.ReadLine();
			if (entry == null)
				return null;
			while (entry.Count(c => c == '"') % 2 == 1 && !reader.EndOfStream)
			{
				entry += "\n" + reader.ReadLine();
			}
			return entry;
		}
	}
}
