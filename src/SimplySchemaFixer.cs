using System;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Applies to the company what SimplySchemaComparer found.
	/// </summary>
	class SimplySchemaFixer : SimplySchemaXmlFixer
	{
		public SimplySchemaFixer(DbEngine dbEngine) : base(dbEngine)
		{
		}

		protected override bool Fix(SimplySchemaXmlComparer comparer)
		{
			throw new NotImplementedException("Schema repair: issue 7");
		}
	}
}
