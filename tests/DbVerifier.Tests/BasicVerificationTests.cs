/*
 * Tests the basic repairs end to end. DAMAGE breaks data dictionary rows, id counters, an
 * over-long reference, and null and duplicated journal keys. The program then runs on the company,
 * and AssertRepaired compares it with an untouched TestCompany. Dump turns query results into text
 * so that tables from two companies compare as strings. Other tests cover a password-protected
 * company, a run whose summary is answered through a callback, a company version with no
 * reference, and engine fix methods given null.
 */
using System;
using System.Data;
using System.IO;
using Simply.Conversion.Verification;
using Simply.Conversion.Verification.Resources;
using Xunit;

namespace DbVerifier.Tests
{
	public class BasicVerificationTests
	{
		/// <summary>
		/// The damage the basic checks repair.
		/// </summary>
		internal const string DAMAGE =
			"DELETE FROM DATADICT WHERE TABLENAME = 'tITRec';" +
			"UPDATE DATADICT SET TABLEDATA = X'0102' WHERE TABLENAME = 'tJourEnt';" +
			"UPDATE DATADICT SET TABLEDATA = NULL WHERE TABLENAME = 'tCompOth';" +
			"DELETE FROM tNxtPIds WHERE lId = 2;" +
			"UPDATE tNxtPIds SET lNextId = 1 WHERE lId = 1;" +
			"UPDATE tNxtPIds SET lNextId = 500 WHERE lId = 3;" +
			"INSERT INTO tITRec VALUES (10, 'ABCDEFGHIJKLMNOPQRST', 'PAY', 12);" +
			"ALTER TABLE tJourEnt DROP PRIMARY KEY, MODIFY lId INT NULL;" +
			"INSERT INTO tJourEnt (lId, sComment) VALUES (NULL, 'null'), (50, 'twin'), (50, 'twin');";

		/// <summary>
		/// Checks each repair that DAMAGE calls for. The DATADICT rows must equal the reference's
		/// byte for byte, and the counters must equal the reference's except id 3. The 20-character
		/// sRef on record 10 must be cut to its first 15 characters, the null journal key must be
		/// gone, the twin rows with key 50 must become one, and tVerLog must hold a run dated
		/// today.
		/// </summary>
		internal static void AssertRepaired(TestCompany company, string reference)
		{
			Assert.Equal(Dump(reference, "SELECT TABLENAME, HEX(TABLEDATA) FROM DATADICT ORDER BY 1"),
				Dump(company.Path, "SELECT TABLENAME, HEX(TABLEDATA) FROM DATADICT ORDER BY 1"));
			// A counter above the reference's is left alone.
			Assert.Equal(Dump(reference, "SELECT lId, lNextId FROM tNxtPIds ORDER BY 1").Replace("3,3;", "3,500;"),
				Dump(company.Path, "SELECT lId, lNextId FROM tNxtPIds ORDER BY 1"));
			Assert.Equal("ABCDEFGHIJKLMNO", company.Scalar("SELECT sRef FROM tITRec WHERE lId = 10"));
			Assert.Equal(0L, company.Scalar("SELECT COUNT(*) FROM tJourEnt WHERE lId IS NULL"));
			Assert.Equal(1L, company.Scalar("SELECT COUNT(*) FROM tJourEnt WHERE lId = 50"));
			Assert.Equal(DateTime.Today, company.Scalar("SELECT MAX(dtLastRan) FROM tVerLog"));
		}

		/// <summary>
		/// Joins each row's values with commas and ends each row with a semicolon, so row (3, 500)
		/// becomes "3,500;". AssertRepaired's Replace of "3,3;" depends on this form. An empty
		/// result gives an empty string.
		/// </summary>
		internal static string Dump(string path, string sql)
		{
			string text = "";
			foreach (DataRow row in TestCompany.Query(path, sql).Rows)
				text += String.Join(",", row.ItemArray) + ";";
			return text;
		}

		[Fact]
		public void SilentModeRepairsTheDamagedCompanyInPlace()
		{
			using (TestCompany company = new TestCompany())
			using (TestCompany reference = new TestCompany())
			{
				company.Execute(DAMAGE);
				Assert.Equal(0, company.RunProgram("3", company.Path));

				AssertRepaired(company, reference.Path);
				string log = File.ReadAllText(Path.Combine(TestCompany.ProgramFolder, "DbVerifier.log"));
				// The log must name each repair: dictionary and counter records added or modified,
				// plus the SQL that truncates sRef, deletes null keys and reinserts de-duplicated
				// rows from tVerDuplicates.
				foreach (string fix in new[] { "Added record: DATADICT(tITRec)", "Modified record: DATADICT(tJourEnt)",
					"Added record: tNxtPIds(2)", "Modified record: tNxtPIds(1)", "UPDATE titrec SET `sRef` = LEFT(sRef,15)",
					"DELETE FROM tjourent WHERE `lId` IS NULL", "INSERT INTO tjourent SELECT * FROM tVerDuplicates" })
					Assert.Contains(fix, log);
			}
		}

		[Fact]
		public void SilentModeOpensTheCompanyWithTheGivenPassword()
		{
			using (TestCompany company = new TestCompany())
			{
				// Sets the password for each sysadmin host. Deleting counter 2 gives the run
				// something to log, which shows it opened the company with the password.
				company.Execute("DELETE FROM tNxtPIds WHERE lId = 2;" +
					"ALTER USER 'sysadmin'@'localhost' IDENTIFIED BY 'secret', 'sysadmin'@'127.0.0.1' IDENTIFIED BY 'secret'," +
					" 'sysadmin'@'%' IDENTIFIED BY 'secret';");
				Assert.Equal(0, company.RunProgram("3", company.Path, "secret"));

				Assert.Contains("Added record: tNxtPIds(2)", File.ReadAllText(Path.Combine(TestCompany.ProgramFolder, "DbVerifier.log")));
			}
		}

		[Fact]
		public void AFixThatThrowsFails()
		{
			// Each fix method given null must return false instead of throwing.
			VerificationEngine engine = VerificationEngine.Instance;
			Assert.False(engine.FixSchema(null, null));
			Assert.False(engine.FixSecurity(null, null));
			Assert.False(engine.FixDataDictionary(null, null));
			Assert.False(engine.FixNextPIds(null, null));
			Assert.False(engine.FixCorruptedRecords(null));
			Assert.False(engine.FixOrphanedRecords(null));
			Assert.False(engine.FixNullRecSqlRecords(null));
			Assert.False(engine.FixDuplicatedRecSqlRecords(null));
			Assert.False(engine.FixPaymentOverflowRecords(null));
		}

		/// <summary>
		/// Answers the summary and the error messages with Return, as a user would.
		/// </summary>
		internal static string AnswerMessages(string title)
		{
			// Other titles get null from this callback.
			return title == Strings.VERIFICATION_SUMMARY_TITLE || title == Strings.ERROR_TITLE ? TestCompany.PRESS_RETURN : null;
		}

		[Fact]
		public void ModeOneRepairsABackupAndRestoresIt()
		{
			using (TestCompany company = new TestCompany())
			using (TestCompany reference = new TestCompany())
			{
				company.Execute(DAMAGE);
				Assert.Equal(0, company.RunProgram(AnswerMessages, "1", company.Path));

				// Only the summary window is answered. After the restore, no Test_Backup.SAI file
				// is left beside the company.
				Assert.Equal(new[] { Strings.VERIFICATION_SUMMARY_TITLE }, company.Answered);
				AssertRepaired(company, reference.Path);
				Assert.False(File.Exists(Path.Combine(company.Folder, "Test_Backup.SAI")));
			}
		}

		[Fact]
		public void CleanCompanyGetsNoVerLogRow()
		{
			using (TestCompany company = new TestCompany())
			{
				Assert.Equal(0, company.RunProgram(AnswerMessages, "1", company.Path));

				Assert.Equal(new[] { Strings.VERIFICATION_SUMMARY_TITLE }, company.Answered);
				// With nothing to repair, no tverlog table is created.
				Assert.Equal(0L, company.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_name = 'tverlog'"));
			}
		}

		[Fact]
		public void NoReferenceForTheVersionChangesNothing()
		{
			using (TestCompany company = new TestCompany())
			{
				// Version 16001 has no reference under the program's Data folder;
				// ReferenceSchemaTests generates one for that version and deletes it afterward.
				// Both runs must leave tITRec and tverlog as they were, and the second run answers
				// only an error window.
				company.Execute("UPDATE tFileVer SET nVers = 16001;" + DAMAGE);
				string before = Dump(company.Path, "SELECT lId, sRef FROM tITRec ORDER BY 1");

				Assert.Equal(0, company.RunProgram("3", company.Path));
				Assert.Equal(0, company.RunProgram(AnswerMessages, "1", company.Path));

				Assert.Equal(new[] { Strings.ERROR_TITLE }, company.Answered);
				Assert.Equal(before, Dump(company.Path, "SELECT lId, sRef FROM tITRec ORDER BY 1"));
				Assert.Equal(0L, company.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_name = 'tverlog'"));
			}
		}
	}
}
