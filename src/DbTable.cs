using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// One table of the company, loaded into a DataSet under its own name.
	/// </summary>
	class DbTable
	{
		#region Members

		protected string m_tableName;

		#endregion

		#region Construction

		public DbTable(string tableName)
		{
			m_tableName = tableName;
		}

		#endregion

		#region Properties

		public string TableName
		{
			get { return m_tableName; }
		}

		/// <summary>
		/// The query that loads the table.
		/// </summary>
		protected virtual string SelectSqlString
		{
			get { return String.Format("SELECT * FROM {0}", m_tableName); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fills a DataTable named after this table, with its key, opening the engine's
		/// connection for the time of the load when it is closed. A failure is logged.
		/// </summary>
		public virtual bool AddToDataSet(DbEngine dbEngine, DataSet dataSet)
		{
			bool opened = false;
			try
			{
				if (dbEngine.Connection == null || dbEngine.Connection.State != ConnectionState.Open)
				{
					if (!dbEngine.OpenConnection())
						return false;
					opened = true;
				}

				DbDataAdapter adapter = dbEngine.GetDataAdapterForTable(m_tableName, SelectSqlString);
				adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				adapter.SelectCommand.Transaction = dbEngine.Transaction as DbTransaction;
				adapter.Fill(dataSet);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}
			finally
			{
				if (opened)
					dbEngine.CloseConnection();
			}
			return true;
		}

		/// <summary>
		/// True when the company holds this table; names are matched without regard to case.
		/// </summary>
		public bool DoesTableExist(DbEngine dbEngine)
		{
			List<string> tables = dbEngine.GetTableList();
			if (tables == null)
				return false;

			foreach (string table in tables)
			{
				if (String.Compare(table, m_tableName, true) == 0)
					return true;
			}
			return false;
		}

		#endregion
	}
}
