/*
 * Tests the reference schema files, which live under ProgramFolder/Data/CAN as .xsd and .xml files
 * named by version number. The tests generate them through the window's Generate Schema button,
 * use a generated reference in a repair, and check that a company with nActHistSt set to 2 is
 * refused. They also check that a loaded reference is shaped for a given number of archived years.
 */
using System.IO;
using Simply.Conversion.Verification;
using Xunit;

namespace DbVerifier.Tests
{
	public class ReferenceSchemaTests
	{
		private const string MESSAGE_TITLE = "Internal Message";

		/// <summary>
		/// Presses Generate Schema in the window opened on the company, answers the message,
		/// and closes the window.
		/// </summary>
		private static void GenerateWithTheButton(TestCompany company)
		{
			// Clicks Generate Schema only before anything is answered, presses Return on the
			// message, and clicks Close only after that message, so each window is handled once
			// and in that order.
			company.RunProgram(title => title == MESSAGE_TITLE ? TestCompany.PRESS_RETURN :
				(title == "Generate Schema" && company.Answered.Count == 0) ||
				(title == "Close" && company.Answered.Contains(MESSAGE_TITLE)) ? TestCompany.CLICK : null, "0", company.Path);
			Assert.Contains(MESSAGE_TITLE, company.Answered);
		}

		[Fact]
		public void GenerateThenVerifyWithWhatWasGenerated()
		{
			string reference = Path.Combine(TestCompany.ProgramFolder, "Data", "CAN", "16001");
			using (TestCompany company = new TestCompany())
			using (TestCompany original = new TestCompany())
			{
				// The generated files are deleted in finally so that later tests find no reference
				// for 16001.
				try
				{
					company.Execute("UPDATE tFileVer SET nVers = 16001");
					GenerateWithTheButton(company);
					Assert.True(File.Exists(reference + ".xsd") && File.Exists(reference + ".xml"));

					// The reference is what the repair restores.
					company.Execute(BasicVerificationTests.DAMAGE);
					Assert.Equal(0, company.RunProgram("3", company.Path));
					// Counter 3 is left out because DAMAGE raises it above the reference, and the
					// repair keeps the higher value.
					foreach (string sql in new[] { "SELECT TABLENAME, HEX(TABLEDATA) FROM DATADICT ORDER BY 1",
						"SELECT lId, lNextId FROM tNxtPIds WHERE lId <> 3 ORDER BY 1" })
						Assert.Equal(BasicVerificationTests.Dump(original.Path, sql), BasicVerificationTests.Dump(company.Path, sql));
				}
				finally
				{
					File.Delete(reference + ".xsd");
					File.Delete(reference + ".xml");
				}
			}
		}

		[Fact]
		public void GenerateRefusesACompanyWithTwoHistoricalYears()
		{
			string reference = Path.Combine(TestCompany.ProgramFolder, "Data", "CAN", "16001");
			using (TestCompany company = new TestCompany())
			{
				// With nActHistSt set to 2, generation must write neither file.
				company.Execute("UPDATE tFileVer SET nVers = 16001; UPDATE tCompOth SET nActHistSt = 2");
				GenerateWithTheButton(company);
				Assert.False(File.Exists(reference + ".xsd") || File.Exists(reference + ".xml"));
			}
		}

		[Fact]
		public void ReferenceIsShapedForTheArchivedYears()
		{
			string reference = Path.Combine(TestCompany.ProgramFolder, "Data", "CAN", "15001");
			SimplySchemaXml twoYears = new SimplySchemaXml();
			twoYears.LoadSchemaXml(reference);
			// With 2, the tables for years 01 and 02 exist and 03 does not, and both archived-line
			// tables have the same column count. With 0, the year tables are gone and tJourEnt
			// stays.
			twoYears.ModifySchemaXmlForHistoricalData(2);
			foreach (string table in new[] { "tJEH01", "tJEAH01", "tJEH02", "tJEAH02", "tJourEnt" })
				Assert.True(twoYears.Schema.Tables.Contains(table), table);
			Assert.False(twoYears.Schema.Tables.Contains("tJEH03"));
			Assert.Equal(twoYears.Schema.Tables["tJEAH01"].Columns.Count, twoYears.Schema.Tables["tJEAH02"].Columns.Count);

			SimplySchemaXml noYear = new SimplySchemaXml();
			noYear.LoadSchemaXml(reference);
			noYear.ModifySchemaXmlForHistoricalData(0);
			Assert.False(noYear.Schema.Tables.Contains("tJEH01") || noYear.Schema.Tables.Contains("tJEAH01"));
			Assert.True(noYear.Schema.Tables.Contains("tJourEnt"));
		}
	}
}
