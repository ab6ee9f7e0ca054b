using System;
using System.Collections.Generic;
using System.IO;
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
				DbEngine engine = DbManager.Instance.GetDbEngine(company.Path, true);
				Assert.True(engine.Backup());
				DbEngine copy = engine.BackupCopy;
				Assert.True(copy.OpenConnection());
				Assert.True(copy.ExecuteCommand("UPDATE tCompOth SET sCompName = 'Changed'"));
				copy.CloseConnection();

				Assert.Equal("Sample Company", company.Scalar("SELECT sCompName FROM tCompOth"));
				Assert.True(engine.Restore(true, new ProgressTracker()));
				Assert.Equal("Changed", company.Scalar("SELECT sCompName FROM tCompOth"));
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
				Assert.Contains("tjentact", tables);
				DbTableConstraint key = engine.GetTableConstraints("tJEntAct")[0];
				Assert.True(key.IsPrimaryKey && key.IsUnique);
				Assert.Equal(new[] { "lJEntId", "nLineNum" }, key.Columns);
				engine.ClearConnection();

				Assert.True(new LoginModel(company.Path).IsSysadminPassword(""));
				Assert.False(new LoginModel(company.Path).IsSysadminPassword("wrong"));
			}
		}
	}
}
