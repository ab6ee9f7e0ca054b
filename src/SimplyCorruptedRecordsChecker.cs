/*
 * Scans every row of every table of the company in memory. Rows whose primary-key columns hold a
 * null are recorded to be deleted, and rows whose Double columns hold NaN or an infinity are
 * recorded to have those values set to 0. Each entry keeps its live DataRow, so the nested fixer
 * edits those same rows and writes them back table by table through the engine's data adapter.
 * CheckRecords must run before the fixer, which reads the checker's list directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Finds the records whose primary key holds a null, which are removed, and the Double
	/// values that are not numbers, which are set to 0; each only where the engine allows it.
	/// </summary>
	class SimplyCorruptedRecordsChecker : SimplyRecordsChecker
	{
		#region Members
		/// <summary>
		/// Filled by CheckRecords; each entry keeps the DataRow from the DataSet that scan filled,
		/// which the fixer later deletes or edits in place.
		/// </summary>
		private List<SimplyDataRowInvalidRecord> m_corruptedRecordList;
		#endregion

		#region Constructor
		public SimplyCorruptedRecordsChecker(DbEngine dbEngine) : base(dbEngine)
		{
			m_corruptedRecordList = new List<SimplyDataRowInvalidRecord>();
		}
		#endregion

		#region Properties
		public override string CheckerName
		{
			get { return Simply.Conversion.Verification.Resources.Strings.VERIFICATION_RECORDS_CORRUPTED; }
		}

		public override List<SimplyInvalidRecord> RecordsToFixList
		{
			// Returns a new list on each call, so adding to or clearing it leaves the checker's
			// own list unchanged.
			get { return new List<SimplyInvalidRecord>(m_corruptedRecordList.ToArray()); }
		}

		public override bool HasRecordsToFix
		{
			get { return m_corruptedRecordList.Count > 0; }
		}
		#endregion

		#region Methods
		public override bool IsValidForEngine(DbEngine dbEngine)
		{
			DbEngineDifferences differences = DbEngineDifferences.CreateDifferences(dbEngine);
			// The checker applies when the engine supports at least one of its two checks;
			// CheckRecords then skips the check the engine does not support.
			return differences.CanVerifyNullPrimaryKeys || differences.CanVerifyInvalidDoubles;
		}

		public override void CheckRecords()
		{
			DbEngineDifferences differences = DbEngineDifferences.CreateDifferences(DbEngine);
			List<string> tableList = DbEngine.GetTableList();
			// With no table list or no open connection, the scan ends and nothing is found.
			if (tableList == null || !DbEngine.OpenConnection())
				return;

			try
			{
				foreach (string tableName in tableList)
				{
					// Collects the columns of every primary-key constraint of the table; a table
					// with none gives an empty list, so HasNullValue is false for all its rows.
					List<string> keyColumns = new List<string>();
					foreach (DbTableConstraint key in DbEngine.GetTableConstraints(tableName))
					{
						if (key.IsPrimaryKey)
							keyColumns.AddRange(key.Columns);
					}

					DataSet dataSet = new DataSet();
					// Fill loads every row of the table, so the whole table is held in memory
					// while its rows are scanned.
					DbEngine.GetDataAdapterForTable(tableName).Fill(dataSet);
					foreach (DataRow row in dataSet.Tables[tableName].Rows)
					{
						// A row is recorded at most once and a null key takes precedence, so a row
						// with both a null key and a NaN is only removed, never updated.
						if (differences.CanVerifyNullPrimaryKeys && HasNullValue(row, keyColumns))
							AddRecord(row, SimplyInvalidRecord.SimplyRecordOperation.Remove);
						else if (differences.CanVerifyInvalidDoubles && HasInvalidDouble(row))
							AddRecord(row, SimplyInvalidRecord.SimplyRecordOperation.Update);
					}
				}
			}
			finally
			{
				DbEngine.CloseConnection();
			}
		}

		public override SimplyRecordsFixer CreateRecordsFixer()
		{
			return new SimplyCorruptedRecordsFixer(DbEngine);
		}

		private void AddRecord(DataRow row, SimplyInvalidRecord.SimplyRecordOperation operation)
		{
			LogManager.Instance.LogEngine.WriteRecordStatus(LogEngine.LogDbDataStatus.Corrupted,
				row.Table.TableName, GetRecordRowFields(row));
			m_corruptedRecordList.Add(new SimplyDataRowInvalidRecord(row, operation));
		}

		private static bool HasNullValue(DataRow row, List<string> columns)
		{
			foreach (string column in columns)
			{
				if (row.IsNull(column))
					return true;
			}
			return false;
		}

		private static bool HasInvalidDouble(DataRow row)
		{
			foreach (DataColumn column in row.Table.Columns)
			{
				if (IsInvalidDouble(row, column))
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when the row holds a Double in the column that is not a number.
		/// </summary>
		private static bool IsInvalidDouble(DataRow row, DataColumn column)
		{
			// NaN and positive or negative infinity both count. The null test comes first because
			// casting DBNull to double would throw.
			return column.DataType == typeof(Double) && !row.IsNull(column) &&
				(Double.IsNaN((double)row[column]) || Double.IsInfinity((double)row[column]));
		}
		#endregion

		#region Protected Classes
		/// <summary>
		/// A corrupted record and what is done to it.
		/// </summary>
		protected class SimplyDataRowInvalidRecord : SimplyInvalidRecord
		{
			private DataRow m_dataRow;

			public SimplyDataRowInvalidRecord(DataRow row, SimplyRecordOperation operation)
				: base(row.Table.TableName, operation)
			{
				m_dataRow = row;
			}

			public DataRow DataRow
			{
				get { return m_dataRow; }
			}
		}

		/// <summary>
		/// Removes or repairs the rows found, table by table, through the engine's data adapter.
		/// </summary>
		protected class SimplyCorruptedRecordsFixer : SimplyRecordsFixer
		{
			public SimplyCorruptedRecordsFixer(DbEngine dbEngine) : base(dbEngine)
			{
			}

			public override bool FixInvalidRecords(SimplyRecordsChecker checker)
			{
				bool result = DbEngine.OpenConnection();
				try
				{
					List<DataTable> tables = new List<DataTable>();
					// Reads the checker's private list, which the nested class can reach; the cast
					// throws if a different checker type is passed.
					foreach (SimplyDataRowInvalidRecord record in ((SimplyCorruptedRecordsChecker)checker).m_corruptedRecordList)
					{
						DataRow row = record.DataRow;
						// Each table is collected once, so its adapter Update runs a single time,
						// after all its rows are changed.
						if (!tables.Contains(row.Table))
							tables.Add(row.Table);

						if (record.Operation == SimplyInvalidRecord.SimplyRecordOperation.Remove)
						{
							LogManager.Instance.LogEngine.WriteRecordOperation(LogEngine.LogDbDataOperation.Delete,
								record.TableName, GetRecordRowFields(row));
							row.Delete();
							continue;
						}
						// Every NaN or infinite Double column of the row is set to 0.0, not only
						// the first one; a row holding NaN in one column and infinity in another
						// gets 0.0 in both.
						foreach (DataColumn column in row.Table.Columns)
						{
							if (IsInvalidDouble(row, column))
								row[column] = 0.0;
						}
						LogManager.Instance.LogEngine.WriteRecordOperation(LogEngine.LogDbDataOperation.Modify,
							record.TableName, GetRecordRowFields(row));
					}

					foreach (DataTable table in tables)
					{
						// If the connection did not open, the rows are still changed in memory but
						// nothing is written, and the method returns false.
						if (result)
							DbEngine.GetDataAdapterForTable(table.TableName).Update(table);
					}
				}
				catch (Exception e)
				{
					LogManager.Instance.LogEngine.WriteException(e);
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
