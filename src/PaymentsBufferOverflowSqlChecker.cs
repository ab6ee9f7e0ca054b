/*
 * Finds titrec rows in journal 12 whose sRef is longer than 15 characters and, when any exist,
 * queues one invalid record whose SQL update cuts each of those sRef values to its first 15
 * characters. The same where clause selects and updates, so only the rows found are changed.
 * LogRecordsFromQuery lists each such row with its lId, sSource3, full sRef and shortened sRef.
 */
using System;
using System.Data;

namespace Simply.Conversion.Verification
{
	internal class PaymentsBufferOverflowSqlChecker : SimplyCustomSqlChecker
	{
		public PaymentsBufferOverflowSqlChecker(DbEngine dbEngine) : base(dbEngine)
		{ }

		public override string CheckerName { get { return "Payments Buffer Overflow Record Checker"; } }

		public override bool IsValidForEngine(DbEngine dbEngine)
		{
			SimplyVersionInfo versionInfo = new SimplyVersionInfo();
			versionInfo.SetVersion(dbEngine);

			// The check applies only when the engine's major version is exactly 15001.
			return (versionInfo.MajorVersion == 15001);
		}


		public override void CheckRecords()
		{
			string sqlString = "";

			SqlBuilder sqlBuilder = this.DbEngine.GetSqlBuilder();

			sqlString = sqlBuilder.BuildSelectSqlString("titrec", "lId", "sRef", "sSource3");

			SqlClauseBuilder overflowClause = sqlBuilder.CreateSqlClauseBuilder();
			SqlClauseBuilder longRefClause = sqlBuilder.CreateSqlClauseBuilder();
			SqlClauseBuilder paymentsJournalClause = sqlBuilder.CreateSqlClauseBuilder();

			longRefClause.BuildSqlClauseString(SqlFunctionType.LENGTH, new SqlColumnNameDataType("sRef"), SqlOperatorType.GREATER, SqlFunctionType.NONE, 15);
			paymentsJournalClause.BuildSqlClauseString(SqlFunctionType.NONE, new SqlColumnNameDataType("nJournal"), SqlOperatorType.EQUAL, SqlFunctionType.NONE, 12); //Payments Journal

			// Both conditions are joined with AND, so a long sRef outside journal 12 is not
			// matched.
			overflowClause.BuildSqlClauseString(longRefClause, SqlOperatorType.AND, paymentsJournalClause);

			// InsertWhereClause appends to the statement built last, here the SELECT.
			sqlString = sqlBuilder.InsertWhereClause(overflowClause);

			if (CheckForRecordsFromQuery("titrec", sqlString))
			{
				SimplySqlInvalidRecord record = new SimplySqlInvalidRecord("titrec", SimplyInvalidRecord.SimplyRecordOperation.Update);
				record.Description = "Payment buffer overflow records in tITRec";

				// The UPDATE must be built right before InsertWhereClause, which appends to it;
				// reusing overflowClause limits the truncation to the rows the SELECT found.
				sqlString = sqlBuilder.BuildUpdateSqlString("titrec", "sRef", "LEFT(sRef,15)");
				sqlString = sqlBuilder.InsertWhereClause(overflowClause);

				record.SqlStatements.Add(sqlString);

				this.InvalidRecordList.Add(record);
			}
		}


		protected override void LogRecordsFromQuery(DataTable dataTable)
		{
			LogManager.Instance.LogEngine.LogInternalMsg("Payment buffer overflow records in tITRec: (lId, Check #, sRef, new sRef)");
			LogManager.Instance.LogEngine.Indent();

			foreach (DataRow row in dataTable.Rows)
			{
				// Columns follow the SELECT order (lId, sRef, sSource3); a 20-character sRef is
				// logged next to its 15-character prefix.
				string sMsg = String.Format("{0}, {1}, \"{2}\", \"{3}\"", row[0].ToString(), row[2].ToString(), row[1].ToString(), row[1].ToString().Substring(0, 15));

				LogManager.Instance.LogEngine.LogInternalMsg(sMsg);
			}

			LogManager.Instance.LogEngine.Unindent();
		}
	}
}
