using Amazon.S3.Model;
using System.IO;

namespace Flow.View.Project
{
	/// <summary>
	/// An archive found on S3, listed by its file name in the remote import list.
	/// </summary>
	public class S3ObjectWrapper
	{
		public S3ObjectWrapper(S3Object s3Object)
		{
			S3Object = s3Object;
		}

		public S3Object S3Object { get; private set; }

		public string FileName
		{
			get { return Path.GetFileName(S3Object.Key); }
		}
	}
}
