namespace Simply.Conversion.Verification
{
	/// <summary>
	/// A column named in SQL, with or without its table; a null column name stands for every
	/// column of the table.
	/// </summary>
	class SqlColumnNameDataType
	{
		private string m_tableName;
		private string m_columnName;

		public SqlColumnNameDataType(string columnName) : this(null, columnName)
		{
		}

		public SqlColumnNameDataType(string tableName, string columnName)
		{
			m_tableName = tableName;
			m_columnName = columnName;
		}

		public string TableName
		{
			get { return m_tableName; }
		}

		public string ColumnName
		{
			get { return m_columnName; }
		}
	}
}
