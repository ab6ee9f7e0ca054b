namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of every checker: its name for the log and the summary, whether it found problems
	/// and whether they were fixed.
	/// </summary>
	abstract class SimplyChecker
	{
		#region Members
		private bool m_hasFixedProblems;
		#endregion

		#region Construction
		protected SimplyChecker()
		{
			m_hasFixedProblems = false;
		}
		#endregion

		#region Properties
		public abstract string CheckerName { get; }

		public abstract bool HasProblemsToFix { get; }

		/// <summary>
		/// Set by the fixer once the problems found were fixed.
		/// </summary>
		public bool HasFixedProblems
		{
			get { return m_hasFixedProblems; }
			set { m_hasFixedProblems = value; }
		}
		#endregion

		#region Methods
		public abstract bool IsValidForEngine(DbEngine dbEngine);
		#endregion
	}
}
