/*
 * Tests the database layer without the window: DbEngine backups through DbManager, restoring or
 * removing the copy, table and key listing, the sysadmin password check, and the SQL text
 * MySqlBuilder writes. The backup tests open BackupCopy and change it. They then check that the
 * company takes the change only through Restore, while RemoveBackup deletes the copy and leaves
 * the company as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Simply.Conversion.Verification;
using Xunit;

namespace DbVerifier.Tests
{
	public class DatabaseLayerTests
	{
		[Fact]
		public void BackupChangeTheCopyRestore()
		{
			using (TestCompany company = new TestCompany())
			{
				// True here and in the other backup test; the read-only test passes false.
				DbEngine engine = DbManager.Instance.GetDbEngine(company.Path, true);
				Assert.True(engine.Backup());
				DbEngine copy = engine.BackupCopy;
				Assert.True(copy.OpenConnection());
				Assert.True(copy.ExecuteCommand("UPDATE tCompOth SET sCompName = 'Changed'"));
				copy.CloseConnection();

				// Before Restore the company still has its own name, so the update went only to
				// the copy.
				Assert.Equal("Sample Company", company.Scalar("SELECT sCompName FROM tCompOth"));
				Assert.True(engine.Restore(true, new ProgressTracker()));
				Assert.Equal("Changed", company.Scalar("SELECT sCompName FROM tCompOth"));
				// Restore leaves neither the copy's file nor a folder with the .SAJ extension
				// beside it.
				Assert.False(File.Exists(copy.DbPath) || Directory.Exists(Path.ChangeExtension(copy.DbPath, ".SAJ")));
			}
		}

		[Fact]
		public void RemoveBackupLeavesTheOriginal()
		{
			using (TestCompany company = new TestCompany())
			{
				DbEngine engine = DbManager.Instance.GetDbEngine(company.Path, true);
				Assert.True(engine.Backup());
				DbEngine copy = engine.BackupCopy;
				Assert.True(copy.OpenConnection());
				Assert.True(copy.ExecuteCommand("DELETE FROM tITRec"));
				copy.CloseConnection();

				Assert.True(engine.RemoveBackup());
				Assert.False(File.Exists(copy.DbPath));
				// All 4 rows the sample company has in tITRec are still there.
				Assert.Equal(4L, company.Scalar("SELECT COUNT(*) FROM tITRec"));
			}
		}

		[Fact]
		public void TablesKeysAndPasswords()
		{
			using (TestCompany company = new TestCompany())
			{
				DbEngine engine = DbManager.Instance.GetDbEngine(company.Path, false);
				List<string> tables = engine.GetTableList();
				// Table names come back in lower case.
				Assert.Contains("tjentact", tables);
				DbTableConstraint key = engine.GetTableConstraints("tJEntAct")[0];
				Assert.True(key.IsPrimaryKey && key.IsUnique);
				// The first constraint is the primary key, with its two columns in key order.
				Assert.Equal(new[] { "lJEntId", "nLineNum" }, key.Columns);
				engine.ClearConnection();

				// The sample company's sysadmin password is empty.
				Assert.True(new LoginModel(company.Path).IsSysadminPassword(""));
				Assert.False(new LoginModel(company.Path).IsSysadminPassword("wrong"));
			}
		}

		[Fact]
		public void BackupOfAMissingCompanyFails()
		{
			// The folder does not exist, so Backup fails and sets no copy.
			DbEngine engine = DbManager.Instance.GetDbEngine(Path.Combine(Path.GetTempPath(), "dbverifier-missing", "Gone.SAI"), true);
			Assert.False(engine.Backup());
			Assert.Null(engine.BackupCopy);
		}

		[Fact]
		public void MySqlBuilderRendersValuesAndJoinChains()
		{
			SqlBuilder builder = new MySqlBuilder();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// fr-CA writes decimals with a comma, so this checks that 1.5 is still written with a
			// dot. The finally block restores the thread's culture for later tests.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-CA");
			try
			{
				// The quote is doubled, the backslash is doubled, the date keeps only its day, and
				// null becomes NULL.
				Assert.Equal("INSERT INTO tVerLog (`sName`, `dtLastRan`, `lId`, `dAmount`) VALUES ('O''Brien \\\\', '2020-03-05', NULL, 1.5)",
					builder.BuildInsertValuesSqlString("tVerLog", new[] { "sName", "dtLastRan", "lId", "dAmount" },
						new object[] { "O'Brien \\", new DateTime(2020, 3, 5, 14, 30, 0), null, 1.5 }));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			System.Data.DataSet schema = new System.Data.DataSet();
			System.Data.DataColumn line = schema.Tables.Add("a").Columns.Add("lBId", typeof(int));
			System.Data.DataColumn header = schema.Tables.Add("b").Columns.Add("lId", typeof(int));
			System.Data.DataColumn headerParent = schema.Tables["b"].Columns.Add("lCId", typeof(int));
			System.Data.DataColumn top = schema.Tables.Add("c").Columns.Add("lId", typeof(int));
			// Chains a to b, then b to c. The builder wraps the first join in parentheses and
			// appends the second.
			builder.BeginBuildJoinSubQueriesSqlString("a");
			builder.InsertJoinSqlString("a", "b", SqlBuilder.JoinTypes.JoinType_Left, new[] { line }, new[] { header });
			builder.InsertJoinSqlString("b", "c", SqlBuilder.JoinTypes.JoinType_Left, new[] { headerParent }, new[] { top });
			Assert.Equal("(a LEFT JOIN b ON a.`lBId` = b.`lId`) LEFT JOIN c ON b.`lCId` = c.`lId`",
				builder.EndBuildJoinSubQueriesSqlString());
		}
	}
}
