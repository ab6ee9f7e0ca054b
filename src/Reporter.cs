using System.Collections.Generic;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the reports shown to the user about the checkers of one verification.
	/// </summary>
	abstract class Reporter
	{
		#region Members
		private List<SimplyChecker> m_checkers;
		#endregion

		#region Construction
		protected Reporter()
		{
			m_checkers = new List<SimplyChecker>();
		}
		#endregion

		#region Properties
		protected List<SimplyChecker> Checkers
		{
			get { return m_checkers; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds a checker to the report; a checker whose step did not run is null and is skipped.
		/// </summary>
		public void AddCheckerToReport(SimplyChecker checker)
		{
			if (checker != null)
				m_checkers.Add(checker);
		}

		/// <summary>
		/// Shows the summary of what was found and fixed.
		/// </summary>
		public abstract void DisplayErrorReport();

		/// <summary>
		/// Asks whether the problems found are to be fixed; true when nothing needs asking.
		/// </summary>
		public virtual bool PromptToFixErrors()
		{
			return true;
		}

		/// <summary>
		/// How many invalid records the checker found in each table, in the order found.
		/// </summary>
		protected static List<KeyValuePair<string, int>> CountRecordsByTable(SimplyRecordsChecker checker)
		{
			List<string> tables = new List<string>();
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (SimplyInvalidRecord record in checker.RecordsToFixList)
			{
				if (!counts.ContainsKey(record.TableName))
				{
					tables.Add(record.TableName);
					counts[record.TableName] = 0;
				}
				counts[record.TableName]++;
			}

			List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
			foreach (string table in tables)
				result.Add(new KeyValuePair<string, int>(table, counts[table]));
			return result;
		}
		#endregion
	}
}
