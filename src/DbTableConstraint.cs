using System.Collections.Generic;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// A key of a table as the engine reports it: its name, its columns in order, and whether
	/// it is unique or the primary key.
	/// </summary>
	class DbTableConstraint
	{
		private string m_name;
		private bool m_isUnique;
		private bool m_isPrimaryKey;
		private List<string> m_columns;

		public DbTableConstraint(string name, bool isUnique, bool isPrimaryKey)
		{
			m_name = name;
			m_isUnique = isUnique;
			m_isPrimaryKey = isPrimaryKey;
			m_columns = new List<string>();
		}

		public string Name
		{
			get { return m_name; }
		}

		public bool IsUnique
		{
			get { return m_isUnique; }
		}

		public bool IsPrimaryKey
		{
			get { return m_isPrimaryKey; }
		}

		public List<string> Columns
		{
			get { return m_columns; }
		}
	}
}
