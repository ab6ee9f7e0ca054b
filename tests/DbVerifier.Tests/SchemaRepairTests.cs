/*
 * Tests the schema comparer, the security checker, the Jet SQL builder and the schema fixer. Table
 * builds DataTables from name and type pairs. ReadSchema writes tables to an .xsd file in a
 * temporary folder and loads it back through SimplySchemaXml, so the comparer sees the schemas as
 * it would from files. The fixer test damages a company's structure, compares it with the 15001
 * reference, fixes it and compares again. The last test runs the program on a file holding Jet
 * text.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using Simply.Conversion.Verification;
using Simply.Conversion.Verification.Resources;
using Xunit;

namespace DbVerifier.Tests
{
	public class SchemaRepairTests
	{
		/// <summary>
		/// A schema of one table, written to a file and read back as the program reads schemas.
		/// </summary>
		private static SimplySchemaXml ReadSchema(string folder, string name, params DataTable[] tables)
		{
			DataSet dataSet = new DataSet();
			foreach (DataTable table in tables)
				dataSet.Tables.Add(table);
			string path = Path.Combine(folder, name);
			// Only the schema is written. LoadSchemaXml takes the path without an extension.
			dataSet.WriteXmlSchema(path + ".xsd");

			SimplySchemaXml schemaXml = new SimplySchemaXml();
			schemaXml.LoadSchemaXml(path);
			return schemaXml;
		}

		/// <summary>
		/// Takes columns as alternating names and types, so ("lId", typeof(int), "sName",
		/// typeof(string)) makes two columns. An odd count or a non-Type entry throws at the index
		/// or at the cast.
		/// </summary>
		private static DataTable Table(string name, params object[] columns)
		{
			DataTable table = new DataTable(name);
			for (int i = 0; i < columns.Length; i += 2)
				table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
			return table;
		}

		[Fact]
		public void ComparerFindsEachKindOfDifference()
		{
			// Each run gets its own folder, which the finally block deletes along with its files.
			string folder = Path.Combine(Path.GetTempPath(), "dbverifier-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// tA differs in each way: sName is 20 long against 30, sComment is misspelled
				// sComent, dAmount is missing, lExtra is extra, and the uName key is missing.
				DataTable reference = Table("tA", "lId", typeof(int), "sName", typeof(string), "sComment", typeof(string), "dAmount", typeof(double));
				reference.Columns["sName"].MaxLength = 20;
				reference.Constraints.Add(new UniqueConstraint("PRIMARY", reference.Columns["lId"], true));
				reference.Constraints.Add(new UniqueConstraint("uName", reference.Columns["sName"]));
				DataTable company = Table("tA", "lId", typeof(int), "sName", typeof(string), "sComent", typeof(string), "lExtra", typeof(int));
				company.Columns["sName"].MaxLength = 30;
				company.Constraints.Add(new UniqueConstraint("PRIMARY", company.Columns["lId"], true));

				// tD: both columns renamed, the first one included, with tied scores. tE: a foreign
				// key to add stands for one of two extra keys; the other is still removed.
				DataTable keys = Table("tE", "lId", typeof(int), "lBId", typeof(int));
				keys.Constraints.Add(new UniqueConstraint("uA", keys.Columns["lId"]));
				keys.Constraints.Add(new UniqueConstraint("uB", keys.Columns["lBId"]));
				// tC has the same columns in another order, which must not count as a difference.
				SimplySchemaXml referenceXml = ReadSchema(folder, "reference", reference, Table("tB", "lId", typeof(int)), Table("tC", "a", typeof(int), "b", typeof(string)),
					Table("tD", "sNameA", typeof(string), "sNameB", typeof(string)), Table("tE", "lId", typeof(int), "lBId", typeof(int)));
				// Both tables must be in one DataSet for the foreign key, so it is added once the
				// reference is loaded.
				DataTable foreign = referenceXml.Schema.Tables["tE"];
				foreign.Constraints.Add(new ForeignKeyConstraint("fkB", referenceXml.Schema.Tables["tB"].Columns["lId"], foreign.Columns["lBId"]));
				SimplySchemaComparer comparer = new SimplySchemaComparer();
				comparer.Initialize(referenceXml,
					ReadSchema(folder, "company", company, Table("tX", "lId", typeof(int)), Table("tC", "b", typeof(string), "a", typeof(int)),
					Table("tD", "sNameX", typeof(string), "sNameY", typeof(string)), keys));
				comparer.Compare();

				Assert.True(comparer.HasDifferences);
				Assert.Equal(new[] { "tB" }, comparer.TablesToAdd);
				Assert.Equal(new[] { "tX" }, comparer.TablesToRemove);
				Assert.Equal(new[] { "tA", "tC", "tD" }, comparer.TablesToModify);
				// With tied scores, sNameX pairs with sNameA and sNameY with sNameB, in column
				// order.
				Assert.Equal("sNameA", comparer.TableDifferences["tD"].ColumnsToRename["sNameX"]);
				Assert.Equal("sNameB", comparer.TableDifferences["tD"].ColumnsToRename["sNameY"]);
				Assert.Equal(new[] { "uB" }, comparer.TableDifferences["tE"].KeysToRemove);
				SimplySchemaComparer.TableDifference difference = comparer.TableDifferences["tA"];
				Assert.Equal(new[] { "dAmount" }, difference.ColumnsToAdd);
				Assert.Equal(new[] { "lExtra" }, difference.ColumnsToRemove);
				Assert.Equal("sComment", difference.ColumnsToRename["sComent"]);
				Assert.Equal(new[] { "sName" }, difference.ColumnsToModify);
				Assert.Equal(new[] { "uName" }, difference.KeysToAdd);
				// tC, whose columns differ only in order, gets no entry.
				Assert.False(comparer.TableDifferences.ContainsKey("tC"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void SecurityCheckerFindsAUserWithoutRights()
		{
			string folder = Path.Combine(Path.GetTempPath(), "dbverifier-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				SimplySchemaXml reference = ReadSchema(folder, "reference", Table("tA", "lId", typeof(int)));
				SimplySchemaXml company = ReadSchema(folder, "company", Table("tA", "lId", typeof(int)));
				// The reference gives tA group Admins right 1 and user sysadmin right 2. The
				// company has only the group right, so the checker reports the sysadmin right and
				// no group rights.
				DbSecurity rights = new DbSecurity("tA");
				rights.AddGroupPermission("Admins", 1);
				rights.AddUserPermission("sysadmin", 2);
				rights.AddToDataSet(reference.XmlData);
				DbSecurity groupRights = new DbSecurity("tA");
				groupRights.AddGroupPermission("Admins", 1);
				groupRights.AddToDataSet(company.XmlData);

				SimplySecurityChecker checker = new SimplySecurityChecker();
				checker.Initialize(reference, company);
				checker.Compare();

				Assert.True(checker.HasDifferences);
				Assert.Equal(2, checker.TablesWithBadSecurity[0].UserRights["sysadmin"]);
				Assert.Empty(checker.TablesWithBadSecurity[0].GroupRights);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void JetBuilderWritesATypeForEachColumnAndNumbersWithADot()
		{
			SqlBuilder builder = new OleDbSqlBuilder();
			DataTable table = Table("tA", "sNote", typeof(string), "bPaid", typeof(bool), "mAmount", typeof(decimal));
			// Strings become memo, bools become bit and decimals become currency, each NULL and
			// with its name in brackets.
			Assert.Equal("ALTER TABLE tA ADD [sNote] memo NULL", builder.BuildAddColumnSqlString("tA", table.Columns["sNote"], null));
			Assert.Equal("ALTER TABLE tA ALTER COLUMN [bPaid] bit NULL", builder.BuildModifyColumnSqlString("tA", table.Columns["bPaid"]));
			Assert.Equal("ALTER TABLE tA ADD [mAmount] currency NULL", builder.BuildAddColumnSqlString("tA", table.Columns["mAmount"], null));

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-CA");
			try
			{
				// Under fr-CA the amount is still written as 1.5.
				Assert.Equal("INSERT INTO tA ([mAmount]) VALUES (1.5)", builder.BuildInsertValuesSqlString("tA", new[] { "mAmount" }, new object[] { 1.5 }));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FixerBringsTheCompanyToTheReference()
		{
			using (TestCompany company = new TestCompany())
			{
				// Damages the structure in each way: a dropped table, an extra table, a renamed
				// column, dropped, added and resized columns, a dropped primary key and a moved
				// NOT NULL column.
				company.Execute("DROP TABLE tITRec; CREATE TABLE tExtra (lId INT);" +
					"ALTER TABLE tJourEnt CHANGE sComment sComent VARCHAR(40);" +
					"ALTER TABLE tJEH01 DROP COLUMN nJournal, ADD COLUMN lExtra INT, MODIFY sComment VARCHAR(30);" +
					"ALTER TABLE tJEntAct DROP PRIMARY KEY;" +
					"ALTER TABLE tNxtPIds MODIFY lNextId INT NOT NULL AFTER lId;");
				SimplySchemaXml reference = new SimplySchemaXml();
				reference.LoadSchemaXml(Path.Combine(TestCompany.ProgramFolder, "Data", "CAN", "15001"));
				DbEngine engine = DbManager.Instance.GetDbEngine(company.Path, false);

				SimplySchemaComparer comparer = Compare(reference, engine);
				Assert.True(comparer.HasDifferences);
				Assert.True(comparer.CreateSchemaXmlFixer(engine).FixDifferences(comparer));
				Assert.True(comparer.HasFixedProblems);

				// The second comparison finds no differences, yet it still lists textra for
				// removal, so an extra table does not set HasDifferences.
				comparer = Compare(reference, engine);
				engine.ClearConnection();
				Assert.False(comparer.HasDifferences);
				Assert.Equal(new[] { "textra" }, comparer.TablesToRemove);
				// The 3 comments survive the rename back to sComment, and 5 counter rows keep
				// lNextId above zero after that column moves back.
				Assert.Equal(3L, company.Scalar("SELECT COUNT(sComment) FROM tJourEnt"));
				Assert.Equal(5L, company.Scalar("SELECT COUNT(*) FROM tNxtPIds WHERE lNextId > 0"));
			}
		}

		/// <summary>
		/// Loads the company's schema from the engine instead of a file, then compares it with the
		/// reference.
		/// </summary>
		private static SimplySchemaComparer Compare(SimplySchemaXml reference, DbEngine engine)
		{
			SimplySchemaXml schema = new SimplySchemaXml();
			schema.LoadSchemaXml(engine);
			SimplySchemaComparer comparer = new SimplySchemaComparer();
			comparer.Initialize(reference, schema);
			comparer.Compare();
			return comparer;
		}

		[Fact]
		public void AccessCompanyEndsInTheProgramsMessages()
		{
			using (TestCompany company = new TestCompany())
			{
				string path = Path.Combine(company.Folder, "Access.SAI");
				// The file holds only this text. The run must answer two error windows, leave no
				// backup file, and log that the Jet provider needs Windows.
				File.WriteAllText(path, "Standard Jet DB");

				Assert.Equal(0, company.RunProgram(BasicVerificationTests.AnswerMessages, "1", path));
				Assert.Equal(new[] { Strings.ERROR_TITLE, Strings.ERROR_TITLE }, company.Answered);
				Assert.False(File.Exists(Path.Combine(company.Folder, "Access_Backup.SAI")));
				Assert.Contains("The Microsoft.Jet.OLEDB.4.0 provider needs Windows.",
					File.ReadAllText(Path.Combine(TestCompany.ProgramFolder, "DbVerifier.log")));
			}
		}
	}
}
