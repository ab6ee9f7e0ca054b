using System;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Finds the records that share an lId, in each table that has an lId, and keeps one
	/// record of each lId. The repair is written in MySQL's dialect: the records are kept
	/// aside in a temporary table, one for each lId, while the table's copies are deleted.
	/// </summary>
	class SimplyDuplicatedRecSqlChecker : SimplyCustomSqlChecker
	{
		public const string FIELD_ID = "lId";
		private const string TEMP_TABLE_NAME = "tVerDuplicates";

		public SimplyDuplicatedRecSqlChecker(DbEngine dbEngine) : base(dbEngine)
		{
		}

		public override string CheckerName
		{
			get { return "Duplicated Record Checker"; }
		}

		public override bool IsValidForEngine(DbEngine dbEngine)
		{
			return DbEngineDifferences.CreateDifferences(dbEngine).CanVerifyDuplicatedRecords;
		}

		public override void CheckRecords()
		{
			foreach (string tableName in GetTablesWithColumn(FIELD_ID))
			{
				string duplicatedIds = String.Format("SELECT {0} FROM {1} GROUP BY {0} HAVING COUNT(*) > 1",
					FIELD_ID, tableName);

				if (CheckForRecordsFromQuery(tableName, String.Format("SELECT {0}, COUNT(*) AS nCount FROM {1} GROUP BY {0} HAVING COUNT(*) > 1",
					FIELD_ID, tableName)))
				{
					SimplySqlInvalidRecord record = new SimplySqlInvalidRecord(tableName,
						SimplyInvalidRecord.SimplyRecordOperation.Remove);
					record.Description = String.Format("Records sharing an {0} in {1}", FIELD_ID, tableName);
					record.SqlStatements.Add(String.Format("CREATE TEMPORARY TABLE {0} AS SELECT * FROM {1} WHERE {2} IN ({3}) GROUP BY {2}",
						TEMP_TABLE_NAME, tableName, FIELD_ID, duplicatedIds));
					record.SqlStatements.Add(String.Format("DELETE FROM {0} WHERE {1} IN (SELECT {1} FROM {2})",
						tableName, FIELD_ID, TEMP_TABLE_NAME));
					record.SqlStatements.Add(String.Format("INSERT INTO {0} SELECT * FROM {1}", tableName, TEMP_TABLE_NAME));
					record.SqlStatements.Add(String.Format("DROP TEMPORARY TABLE {0}", TEMP_TABLE_NAME));
					InvalidRecordList.Add(record);
				}
			}
		}
	}
}
