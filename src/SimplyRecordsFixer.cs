namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the fixers that repair the records a SimplyRecordsChecker found.
	/// </summary>
	abstract class SimplyRecordsFixer
	{
		private DbEngine m_dbEngine;

		protected SimplyRecordsFixer(DbEngine dbEngine)
		{
			m_dbEngine = dbEngine;
		}

		protected DbEngine DbEngine
		{
			get { return m_dbEngine; }
		}

		/// <summary>
		/// Fixes the records the checker found and sets its HasFixedProblems.
		/// </summary>
		public abstract bool FixInvalidRecords(SimplyRecordsChecker checker);
	}
}
