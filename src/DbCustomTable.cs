namespace Simply.Conversion.Verification
{
	/// <summary>
	/// A table filled by its own SQL query.
	/// </summary>
	class DbCustomTable : DbTable
	{
		private string m_sqlStatement;

		public DbCustomTable(string tableName, string sqlStatement) : base(tableName)
		{
			m_sqlStatement = sqlStatement;
		}

		protected override string SelectSqlString
		{
			get { return m_sqlStatement; }
		}
	}
}
