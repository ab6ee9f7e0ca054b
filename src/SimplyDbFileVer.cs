namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Helper object to get data from tFileVer, the company's version and country.
	/// </summary>
	class SimplyDbFileVer : DbTable
	{
		public const string TABLE_NAME = "tFileVer";
		public const string FIELD_VERSION = "nVers";
		public const string FIELD_COUNTRY = "nDataType";

		public SimplyDbFileVer() : base(TABLE_NAME)
		{
		}
	}
}
