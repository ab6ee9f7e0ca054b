/*
 * Builds the end-of-verification summary. Each checker with problems adds either its fix lines,
 * through the virtual AddFixedMessages that AdvancedReporter overrides, or just its name. The
 * lines are shown in a modal DisplayText under one of three prompts.
 */
using System;
using System.Collections.Generic;
using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The summary of a verification in a DisplayText window: each checker that found problems,
	/// and what was fixed.
	/// </summary>
	class BasicReporter : Reporter
	{
		public BasicReporter() : base()
		{
		}

		public override void DisplayErrorReport()
		{
			List<string> messages = new List<string>();
			bool hasProblems = false;
			bool allFixed = true;

			foreach (SimplyChecker checker in Checkers)
			{
				if (!checker.HasProblemsToFix)
					continue;

				hasProblems = true;
				// allFixed turns false once any checker with problems has not fixed them; for
				// example, one fixed checker and one unfixed checker give the not-fixed prompt.
				allFixed &= checker.HasFixedProblems;
				if (checker.HasFixedProblems)
					AddFixedMessages(checker, messages);
				else
					messages.Add(checker.CheckerName);
			}

			// The no-problems prompt is tested first, because allFixed stays true when no checker
			// had problems.
			string prompt = !hasProblems ? Strings.VERIFICATION_SUMMARY_NOPROBLEMSFOUND :
				(allFixed ? Strings.VERIFICATION_SUMMARY_PROBLEMSFIXED : Strings.VERIFICATION_SUMMARY_PROBLEMSNOTFIXED);

			using (DisplayText displayText = new DisplayText(Strings.VERIFICATION_SUMMARY_TITLE, Strings.VERIFICATION_SUMMARY_OK,
				null, prompt, messages, true, false))
			{
				displayText.ShowDialog();
			}
		}

		/// <summary>
		/// The lines that tell what a checker fixed.
		/// </summary>
		protected virtual void AddFixedMessages(SimplyChecker checker, List<string> messages)
		{
			if (checker is SimplyDbChecker)
			{
				messages.Add(Strings.VERIFICATION_SUMMARY_FIXEDCORRUPTEDDB);
			}
			else if (checker is SimplyRecordsChecker)
			{
				foreach (KeyValuePair<string, int> table in CountRecordsByTable((SimplyRecordsChecker)checker))
					messages.Add(String.Format(Strings.VERIFICATION_SUMMARY_FIXEDTABLERECORDS, table.Value, table.Key));
			}
			else
			{
				// Any checker that is neither a database checker nor a records checker is reported
				// as a schema fix, by its name.
				messages.Add(String.Format(Strings.VERIFICATION_SUMMARY_FIXEDSCHEMA, checker.CheckerName));
			}
		}
	}
}
