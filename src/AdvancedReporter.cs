using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The summary of an advanced verification, which also reports the record checkers, and
	/// the prompt that asks before records are removed.
	/// </summary>
	class AdvancedReporter : BasicReporter
	{
		public AdvancedReporter() : base()
		{
		}

		/// <summary>
		/// Shows the records found, table by table; Fix answers true.
		/// </summary>
		public override bool PromptToFixErrors()
		{
			List<string> messages = new List<string>();
			messages.Add(Strings.VERIFICATION_PROMPTTOFIX_PROBLEMSFOUND);
			foreach (SimplyChecker checker in Checkers)
			{
				if (checker is SimplyRecordsChecker && checker.HasProblemsToFix)
				{
					foreach (KeyValuePair<string, int> table in CountRecordsByTable((SimplyRecordsChecker)checker))
						messages.Add(String.Format(Strings.VERIFICATION_PROMPTTOFIX_TABLEPROBLEMS, table.Key, table.Value));
				}
			}
			if (messages.Count == 1)
				return true;

			using (FixProblemsPrompt prompt = new FixProblemsPrompt(messages))
			{
				return prompt.ShowDialog() == DialogResult.OK;
			}
		}

		/// <summary>
		/// Invalid numbers that the corrupted records checker set to 0 are told apart from the
		/// records it removed.
		/// </summary>
		protected override void AddFixedMessages(SimplyChecker checker, List<string> messages)
		{
			SimplyCorruptedRecordsChecker corruptedChecker = checker as SimplyCorruptedRecordsChecker;
			if (corruptedChecker == null)
			{
				base.AddFixedMessages(checker, messages);
				return;
			}

			foreach (SimplyInvalidRecord record in corruptedChecker.RecordsToFixList)
			{
				messages.Add(String.Format(record.Operation == SimplyInvalidRecord.SimplyRecordOperation.Update ?
					Strings.VERIFICATION_SUMMARY_FIXEDTABLERECORDS_FORDOUBLE : Strings.VERIFICATION_SUMMARY_FIXEDTABLERECORDS,
					1, record.TableName));
			}
		}
	}
}
