/*
 * Holds the records that a derived checker finds with an SQL query, each record carrying its own
 * repair statements, and hands them to a nested fixer that runs them against the company. The
 * derived checkers shown here call GetTablesWithColumn to pick tables and CheckForRecordsFromQuery
 * to test and log each one. When the query finds rows, they add a record to InvalidRecordList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the checkers that find invalid records with an SQL query and hand the fixer the
	/// SQL statements that repair them.
	/// </summary>
	abstract class SimplyCustomSqlChecker : SimplyRecordsChecker
	{
		#region Members
		private List<SimplySqlInvalidRecord> m_invalidRecordList;
		#endregion

		#region Construction
		protected SimplyCustomSqlChecker(DbEngine dbEngine) : base(dbEngine)
		{
			m_invalidRecordList = new List<SimplySqlInvalidRecord>();
		}
		#endregion

		#region Properties
		protected List<SimplySqlInvalidRecord> InvalidRecordList
		{
			get { return m_invalidRecordList; }
		}

		public override List<SimplyInvalidRecord> RecordsToFixList
		{
			get { return new List<SimplyInvalidRecord>(m_invalidRecordList.ToArray()); }
		}

		public override bool HasRecordsToFix
		{
			get { return m_invalidRecordList.Count > 0; }
		}
		#endregion

		#region Methods
		public override SimplyRecordsFixer CreateRecordsFixer()
		{
			return new SimplyCustomSqlFixer(DbEngine);
		}

		/// <summary>
		/// Runs the query and logs the records it finds.
		/// </summary>
		/// <returns>True when the query found records.</returns>
		protected bool CheckForRecordsFromQuery(string tableName, string sqlStatement)
		{
			DataSet dataSet = new DataSet();
			// A query that cannot be run is treated the same as one that finds nothing.
			if (!new DbCustomTable(tableName, sqlStatement).AddToDataSet(DbEngine, dataSet))
				return false;

			DataTable dataTable = dataSet.Tables[tableName];
			if (dataTable.Rows.Count == 0)
				return false;

			LogRecordsFromQuery(dataTable);
			return true;
		}

		/// <summary>
		/// Virtual so a derived checker can log the found rows another way; by default each row is
		/// logged as corrupted with all its values.
		/// </summary>
		protected virtual void LogRecordsFromQuery(DataTable dataTable)
		{
			foreach (DataRow row in dataTable.Rows)
			{
				LogManager.Instance.LogEngine.WriteRecordStatus(LogEngine.LogDbDataStatus.Corrupted,
					dataTable.TableName, GetRecordRowFields(row));
			}
		}

		/// <summary>
		/// The company's tables that have the column.
		/// </summary>
		protected List<string> GetTablesWithColumn(string columnName)
		{
			List<string> tables = new List<string>();
			List<string> tableList = DbEngine.GetTableList();
			// With no table list or no open connection, the list comes back empty, so the derived
			// check finds nothing.
			if (tableList == null || !DbEngine.OpenConnection())
				return tables;

			try
			{
				foreach (string tableName in tableList)
				{
					DataTable dataTable = new DataTable(tableName);
					DbDataAdapter adapter = DbEngine.GetDataAdapterForTable(tableName);
					// FillSchema reads only the table's columns, not its rows, which is enough to
					// test for the column.
					adapter.FillSchema(dataTable, SchemaType.Source);
					if (dataTable.Columns.Contains(columnName))
						tables.Add(tableName);
				}
			}
			finally
			{
				DbEngine.CloseConnection();
			}
			return tables;
		}
		#endregion

		#region Fixer Classes
		/// <summary>
		/// Runs the statements of every record in one transaction, rolled back on a failure.
		/// </summary>
		protected class SimplyCustomSqlFixer : SimplyRecordsFixer
		{
			public SimplyCustomSqlFixer(DbEngine dbEngine) : base(dbEngine)
			{
			}

			public override bool FixInvalidRecords(SimplyRecordsChecker checker)
			{
				SimplyCustomSqlChecker sqlChecker = (SimplyCustomSqlChecker)checker;
				// If the connection does not open, no statement runs and false is returned.
				bool result = DbEngine.OpenConnection();
				try
				{
					if (result)
					{
						DbEngine.BeginTransaction();
						foreach (SimplySqlInvalidRecord record in sqlChecker.InvalidRecordList)
						{
							foreach (string sqlStatement in record.SqlStatements)
								result = result && DbEngine.ExecuteCommand(sqlStatement);

							LogManager.Instance.LogEngine.WriteRecordOperation(
								record.Operation == SimplyInvalidRecord.SimplyRecordOperation.Remove ?
								LogEngine.LogDbDataOperation.Delete : LogEngine.LogDbDataOperation.Modify,
								record.TableName, new object[] { record.Description });
						}

						// All records succeed together or none does: a single failure rolls back
						// every statement run in this call.
						if (result)
							DbEngine.CommitTransaction();
						else
							DbEngine.DiscardTransaction();
					}
				}
				catch (Exception e)
				{
					LogManager.Instance.LogEngine.WriteException(e);
					// A thrown exception also rolls back everything run so far in the transaction.
					DbEngine.DiscardTransaction();
					result = false;
				}
				finally
				{
					DbEngine.CloseConnection();
				}

				checker.HasFixedProblems = result;
				return result;
			}
		}
		#endregion
	}
}
