/*
 * For each table that has an lId column, builds a SELECT through the engine's SqlBuilder, filtered
 * by an ISNULL clause on lId. When that query finds rows, it queues one record holding a DELETE
 * that removes them.
 */
using System;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Finds the records whose lId is null, in each table that has an lId, and removes them.
	/// </summary>
	class SimplyNullRecSqlChecker : SimplyCustomSqlChecker
	{
		public const string FIELD_ID = "lId";

		public SimplyNullRecSqlChecker(DbEngine dbEngine) : base(dbEngine)
		{
		}

		public override string CheckerName
		{
			get { return "Null Record Checker"; }
		}

		public override bool IsValidForEngine(DbEngine dbEngine)
		{
			return DbEngineDifferences.CreateDifferences(dbEngine).CanVerifyNullRecords;
		}

		public override void CheckRecords()
		{
			foreach (string tableName in GetTablesWithColumn(FIELD_ID))
			{
				// A fresh builder for each table, so the SELECT built for one table does not carry
				// over to the next.
				SqlBuilder sqlBuilder = DbEngine.GetSqlBuilder();
				SqlClauseBuilder nullClause = sqlBuilder.CreateSqlClauseBuilder();
				nullClause.BuildSqlClauseString(SqlFunctionType.ISNULL, new SqlColumnNameDataType(FIELD_ID));

				sqlBuilder.BuildSelectSqlString(tableName);
				string sqlString = sqlBuilder.InsertWhereClause(nullClause);

				if (CheckForRecordsFromQuery(tableName, sqlString))
				{
					SimplySqlInvalidRecord record = new SimplySqlInvalidRecord(tableName,
						SimplyInvalidRecord.SimplyRecordOperation.Remove);
					record.Description = String.Format("Records with a null {0} in {1}", FIELD_ID, tableName);
					// The DELETE reuses the clause string that filtered the query, so it removes
					// the rows selected by the same null-lId condition.
					record.SqlStatements.Add(String.Format("DELETE FROM {0} WHERE {1}", tableName, nullClause.ClauseString));
					InvalidRecordList.Add(record);
				}
			}
		}
	}
}
