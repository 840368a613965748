namespace Flow.Schema.Common
{
	/// <summary>
	/// Fixed values shared by the report builders: report layouts are measured in twips.
	/// </summary>
	public static class Constants
	{
		public const int TWIPS_PER_INCH = 1440;
	}
}
