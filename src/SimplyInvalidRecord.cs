namespace Simply.Conversion.Verification
{
	/// <summary>
	/// A record, or a set of records, of one table found invalid, and how it is fixed.
	/// </summary>
	class SimplyInvalidRecord
	{
		public enum SimplyRecordOperation
		{
			Remove,
			Update
		}

		private string m_tableName;
		private SimplyRecordOperation m_operation;
		private string m_description;

		public SimplyInvalidRecord(string tableName, SimplyRecordOperation operation)
		{
			m_tableName = tableName;
			m_operation = operation;
			m_description = "";
		}

		public string TableName
		{
			get { return m_tableName; }
		}

		public SimplyRecordOperation Operation
		{
			get { return m_operation; }
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}
	}
}
