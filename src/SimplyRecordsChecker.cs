using System.Collections.Generic;
using System.Data;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the checkers that look for invalid records in the company through its engine.
	/// </summary>
	abstract class SimplyRecordsChecker : SimplyChecker
	{
		#region Members
		private DbEngine m_dbEngine;
		#endregion

		#region Construction
		protected SimplyRecordsChecker(DbEngine dbEngine)
		{
			m_dbEngine = dbEngine;
		}
		#endregion

		#region Properties
		protected DbEngine DbEngine
		{
			get { return m_dbEngine; }
		}

		public abstract List<SimplyInvalidRecord> RecordsToFixList { get; }

		public abstract bool HasRecordsToFix { get; }

		public override bool HasProblemsToFix
		{
			get { return HasRecordsToFix; }
		}
		#endregion

		#region Methods
		public abstract void CheckRecords();

		public abstract SimplyRecordsFixer CreateRecordsFixer();

		/// <summary>
		/// The values of a record, for the log.
		/// </summary>
		protected static object[] GetRecordRowFields(DataRow row)
		{
			return row.ItemArray;
		}
		#endregion
	}
}
