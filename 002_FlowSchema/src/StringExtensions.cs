namespace Flow.Schema
{
	/// <summary>
	/// String helpers of the schema code.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// The value, or the fallback when the value is null.
		/// </summary>
		public static string IfNull(this string value, string fallback)
		{
			return value ?? fallback;
		}
	}
}
