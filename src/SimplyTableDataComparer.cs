/*
 * Finds which reference rows of one table are missing from the company or differ from it, and
 * writes them across. Compare takes the key columns from the reference table's primary key and
 * looks each reference row up in the company table by those keys. It keeps only the key values, in
 * RecordsToAdd or RecordsToModify. The nested fixer later looks the full rows up again by those
 * keys, copies the shared columns and saves them through the engine's data adapter. Company rows
 * absent from the reference are never reported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Compares the rows of one table of the reference with the company's, keyed by the
	/// table's primary key: a reference row missing from the company is to be added, one that
	/// differs is to be updated.
	/// </summary>
	abstract class SimplyTableDataComparer : SimplySchemaXmlComparer
	{
		#region Members
		private List<object[]> m_recordsToAdd;
		private List<object[]> m_recordsToModify;
		private string[] m_keyColumns;
		#endregion

		#region Construction
		protected SimplyTableDataComparer()
		{
			m_recordsToAdd = new List<object[]>();
			m_recordsToModify = new List<object[]>();
			// Empty until Compare runs; with no key columns FindRow accepts the first live row of
			// any table.
			m_keyColumns = new string[0];
		}
		#endregion

		#region Properties
		/// <summary>
		/// The table compared.
		/// </summary>
		public abstract DbTable DatabaseTable { get; }

		public List<object[]> RecordsToAdd
		{
			get { return m_recordsToAdd; }
		}

		public List<object[]> RecordsToModify
		{
			get { return m_recordsToModify; }
		}

		public override bool HasDifferences
		{
			// Example: 2 keys to add and 0 to modify gives 2 > 0, so HasProblemsToFix is true.
			get { return m_recordsToAdd.Count + m_recordsToModify.Count > 0; }
		}
		#endregion

		#region Methods
		public override bool IsValidForEngine(DbEngine dbEngine)
		{
			return DbEngineDifferences.CreateDifferences(dbEngine).CanVerifyDataTables;
		}

		public override void Initialize(SimplySchemaXml source, SimplySchemaXml destination)
		{
			base.Initialize(source, destination);
			// Compare only appends to these lists, so clearing them here keeps an earlier
			// comparison's keys out of the next one.
			m_recordsToAdd.Clear();
			m_recordsToModify.Clear();
		}

		public override void Compare()
		{
			if (!IsInitialized)
				return;

			string tableName = DatabaseTable.TableName;
			DataTable srcTable = SrcXmlData.Tables[tableName];
			DataTable destTable = DestXmlData.Tables[tableName];
			// A table absent from either side is logged as missing and adds nothing to either
			// list.
			if (srcTable == null || destTable == null)
			{
				LogManager.Instance.LogEngine.WriteTableStatus(LogEngine.LogDbDataStatus.Missing, tableName);
				return;
			}

			// A table with no primary key gives no key columns, so every reference row matches the
			// company's first live row and is compared only with it.
			m_keyColumns = new string[srcTable.PrimaryKey.Length];
			for (int i = 0; i < m_keyColumns.Length; i++)
				m_keyColumns[i] = srcTable.PrimaryKey[i].ColumnName;

			VerificationEngine.Instance.Progress.AddProgress(CheckerName, srcTable.Rows.Count, false);
			foreach (DataRow srcRow in srcTable.Rows)
			{
				VerificationEngine.Instance.Progress.UpdateProgress(1);
				object[] keys = GetKeys(srcRow);
				DataRow destRow = FindRow(destTable, keys);
				if (destRow == null)
				{
					LogManager.Instance.LogEngine.WriteRecordStatus(LogEngine.LogDbDataStatus.Missing, tableName, keys);
					AddRecordToAdd(keys);
				}
				else if (!AreRecordsSame(srcRow, destRow))
				{
					LogManager.Instance.LogEngine.WriteRecordStatus(LogEngine.LogDbDataStatus.Corrupted, tableName, keys);
					AddRecordToModify(keys);
				}
			}
			VerificationEngine.Instance.Progress.RemoveProgress();
		}

		public override SimplySchemaXmlFixer CreateSchemaXmlFixer(DbEngine dbEngine)
		{
			return new SimplyTableDataFixer(dbEngine);
		}

		protected virtual void AddRecordToAdd(object[] keys)
		{
			m_recordsToAdd.Add(keys);
		}

		protected virtual void AddRecordToModify(object[] keys)
		{
			m_recordsToModify.Add(keys);
		}

		/// <summary>
		/// True when every column of the reference row holds the same value in the company's.
		/// </summary>
		protected virtual bool AreRecordsSame(DataRow srcRow, DataRow destRow)
		{
			foreach (DataColumn column in srcRow.Table.Columns)
			{
				// Columns the company lacks are skipped, and columns only the company has are
				// never looked at. Equals compares the boxed values, so DBNull equals DBNull, but
				// an Int32 1 and an Int64 1 count as different.
				if (destRow.Table.Columns.Contains(column.ColumnName) &&
					!srcRow[column].Equals(destRow[column.ColumnName]))
					return false;
			}
			return true;
		}

		private object[] GetKeys(DataRow row)
		{
			object[] keys = new object[m_keyColumns.Length];
			for (int i = 0; i < keys.Length; i++)
				keys[i] = row[m_keyColumns[i]];
			return keys;
		}

		/// <summary>
		/// The row of the table whose key columns hold the keys, or null.
		/// </summary>
		private DataRow FindRow(DataTable table, object[] keys)
		{
			foreach (DataRow row in table.Rows)
			{
				// A deleted row is skipped because reading its current values throws.
				if (row.RowState == DataRowState.Deleted)
					continue;

				bool found = true;
				for (int i = 0; i < keys.Length && found; i++)
					found = keys[i].Equals(row[m_keyColumns[i]]);
				if (found)
					return row;
			}
			return null;
		}
		#endregion

		#region Fixer Classes
		/// <summary>
		/// Writes the rows to add and to update into the company through the engine's data
		/// adapter, each logged.
		/// </summary>
		protected class SimplyTableDataFixer : SimplySchemaXmlFixer
		{
			public SimplyTableDataFixer(DbEngine dbEngine) : base(dbEngine)
			{
			}

			/// <summary>
			/// Returns false when the connection cannot be opened or when any step throws; once
			/// opened, the connection is closed on every path.
			/// </summary>
			protected override bool Fix(SimplySchemaXmlComparer comparer)
			{
				SimplyTableDataComparer dataComparer = (SimplyTableDataComparer)comparer;
				string tableName = dataComparer.DatabaseTable.TableName;
				DataTable srcTable = dataComparer.SrcXmlData.Tables[tableName];

				if (!DbEngine.OpenConnection())
					return false;
				try
				{
					DataSet dataSet = new DataSet();
					DbDataAdapter adapter = DbEngine.GetDataAdapterForTable(tableName);
					// The company table is filled fresh from the database here, not taken from
					// DestXmlData, and the adapter writes back these rows.
					adapter.Fill(dataSet);
					DataTable destTable = dataSet.Tables[tableName];

					foreach (object[] keys in dataComparer.RecordsToAdd)
					{
						DataRow destRow = destTable.NewRow();
						CopyRecord(dataComparer.FindRow(srcTable, keys), destRow);
						// Rows added here are marked Added and rows CopyRecord changes become
						// Modified; the single adapter.Update call sends each row according to
						// that state.
						destTable.Rows.Add(destRow);
						LogManager.Instance.LogEngine.WriteRecordOperation(LogEngine.LogDbDataOperation.Add, tableName, keys);
					}
					foreach (object[] keys in dataComparer.RecordsToModify)
					{
						// The key columns used to look up the company row come from the reference
						// table's primary key.
						CopyRecord(dataComparer.FindRow(srcTable, keys), dataComparer.FindRow(destTable, keys));
						LogManager.Instance.LogEngine.WriteRecordOperation(LogEngine.LogDbDataOperation.Modify, tableName, keys);
					}

					adapter.Update(dataSet);
				}
				catch (Exception e)
				{
					LogManager.Instance.LogEngine.WriteException(e);
					// Add and Modify entries already logged above stay in the log even though
					// nothing was saved.
					return false;
				}
				finally
				{
					DbEngine.CloseConnection();
				}
				return true;
			}

			private void CopyRecord(DataRow srcRow, DataRow destRow)
			{
				foreach (DataColumn column in srcRow.Table.Columns)
				{
					// Only the columns both tables share are copied, which is the same set
					// AreRecordsSame compares.
					if (destRow.Table.Columns.Contains(column.ColumnName))
						destRow[column.ColumnName] = srcRow[column];
				}
			}
		}
		#endregion
	}
}
