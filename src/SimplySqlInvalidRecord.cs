using System.Collections.Generic;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Invalid records that are fixed by running SQL statements.
	/// </summary>
	class SimplySqlInvalidRecord : SimplyInvalidRecord
	{
		private List<string> m_sqlStatements;

		public SimplySqlInvalidRecord(string tableName, SimplyRecordOperation operation)
			: base(tableName, operation)
		{
			m_sqlStatements = new List<string>();
		}

		public List<string> SqlStatements
		{
			get { return m_sqlStatements; }
		}
	}
}
