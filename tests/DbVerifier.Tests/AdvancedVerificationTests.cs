/*
 * Checks the repair of journal lines left without their header. Each test damages a fresh company
 * with DAMAGE, runs the program on it, and compares table dumps with an undamaged TestCompany used
 * as the reference. With argument "4" the program runs with no answering callback. With "2" a
 * callback presses Escape or Return on the PROMPT_TITLE window and answers other windows through
 * BasicVerificationTests.AnswerMessages. The expected lines are the reference's lines minus those
 * of journal entry 2, whose header DAMAGE deletes.
 */
using Simply.Conversion.Verification.Resources;
using Xunit;

namespace DbVerifier.Tests
{
	public class AdvancedVerificationTests
	{
		/// <summary>
		/// Title of the window the callback matches: Escape declines it and Return accepts it.
		/// </summary>
		private const string PROMPT_TITLE = "Fix Problems";

		/// <summary>
		/// The basic damage, and journal lines whose header is deleted.
		/// </summary>
		private const string DAMAGE = BasicVerificationTests.DAMAGE + "DELETE FROM tJourEnt WHERE lId = 2;";

		/// <summary>
		/// Ordered by entry and line number so that two dumps compare row by row. The tests splice
		/// a WHERE clause in before ORDER to drop entry 2 from the reference's rows.
		/// </summary>
		private const string LINES = "SELECT lJEntId, nLineNum, lAcctId FROM tJEntAct ORDER BY 1, 2";
		private const string ARCHIVED_LINES = "SELECT lJEntId, nLineNum FROM tJEAH01 ORDER BY 1, 2";

		[Fact]
		public void SilentModeRemovesTheOrphansAndNothingElse()
		{
			using (TestCompany company = new TestCompany())
			using (TestCompany reference = new TestCompany())
			{
				company.Execute(DAMAGE);
				Assert.Equal(0, company.RunProgram("4", company.Path));

				// The reference still has entry 2, so its lines are filtered out there. The
				// archived lines in tJEAH01 must match without any filter, which shows the archive
				// is left as it was.
				Assert.Equal(BasicVerificationTests.Dump(reference.Path, LINES.Replace("ORDER", "WHERE lJEntId <> 2 ORDER")),
					BasicVerificationTests.Dump(company.Path, LINES));
				Assert.Equal(BasicVerificationTests.Dump(reference.Path, ARCHIVED_LINES),
					BasicVerificationTests.Dump(company.Path, ARCHIVED_LINES));
				BasicVerificationTests.AssertRepaired(company, reference.Path);
			}
		}

		[Fact]
		public void DeclinedPromptLeavesTheCompanyUnchanged()
		{
			using (TestCompany company = new TestCompany())
			{
				company.Execute(DAMAGE);
				string before = BasicVerificationTests.Dump(company.Path, LINES) +
					BasicVerificationTests.Dump(company.Path, "SELECT lId, sRef FROM tITRec ORDER BY 1");

				Assert.Equal(0, company.RunProgram(title => title == PROMPT_TITLE ? TestCompany.PRESS_ESCAPE :
					BasicVerificationTests.AnswerMessages(title), "2", company.Path));

				// Declining answers the prompt alone, so no summary window follows.
				Assert.Equal(new[] { PROMPT_TITLE }, company.Answered);
				Assert.Equal(before, BasicVerificationTests.Dump(company.Path, LINES) +
					BasicVerificationTests.Dump(company.Path, "SELECT lId, sRef FROM tITRec ORDER BY 1"));
			}
		}

		[Fact]
		public void AcceptedPromptRemovesTheOrphansFromTheBackupAndRestoresIt()
		{
			using (TestCompany company = new TestCompany())
			using (TestCompany reference = new TestCompany())
			{
				company.Execute(DAMAGE);
				Assert.Equal(0, company.RunProgram(title => title == PROMPT_TITLE ? TestCompany.PRESS_RETURN :
					BasicVerificationTests.AnswerMessages(title), "2", company.Path));

				// Accepting is followed by the summary window, in that order.
				Assert.Equal(new[] { PROMPT_TITLE, Strings.VERIFICATION_SUMMARY_TITLE }, company.Answered);
				Assert.Equal(BasicVerificationTests.Dump(reference.Path, LINES.Replace("ORDER", "WHERE lJEntId <> 2 ORDER")),
					BasicVerificationTests.Dump(company.Path, LINES));
			}
		}
	}
}
