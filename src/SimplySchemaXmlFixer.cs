namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the fixers that repair in the company what a SimplySchemaXmlComparer found.
	/// </summary>
	abstract class SimplySchemaXmlFixer
	{
		private DbEngine m_dbEngine;

		protected SimplySchemaXmlFixer(DbEngine dbEngine)
		{
			m_dbEngine = dbEngine;
		}

		protected DbEngine DbEngine
		{
			get { return m_dbEngine; }
		}

		/// <summary>
		/// Fixes the differences and records on the comparer whether they were fixed.
		/// </summary>
		public bool FixDifferences(SimplySchemaXmlComparer comparer)
		{
			comparer.HasFixedProblems = Fix(comparer);
			return comparer.HasFixedProblems;
		}

		protected abstract bool Fix(SimplySchemaXmlComparer comparer);
	}
}
