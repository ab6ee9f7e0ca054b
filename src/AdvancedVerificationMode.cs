/*
 * Extends the basic verification run with record-level checks and repairs. After the base tasks it
 * checks for corrupted and orphaned records, asks whether to fix them when running non-silently,
 * and fixes corrupted then orphaned records. It then checks and fixes orphans a second time. The
 * three checker results are kept in fields so the reporter, the fix prompt and CanMarkTableFixed
 * can read them after the run. Initialize clears those fields and the abort flag for each run.
 */
using System.Windows.Forms;

using ROOTRESSTRINGS = Simply.Conversion.Verification.Resources.Strings;

namespace Simply.Conversion.Verification
{
	#region AdvancedVerificationMode
	/// <summary>
	/// The most advanced and comprehensive verification possible
	/// </summary>
	class AdvancedVerificationMode : BasicVerificationMode
	{
		#region Attributes
		/// <summary>
		/// Set only by PromptToFixRecords, when the user declines the fix; while it is set,
		/// DisplaySummary shows nothing.
		/// </summary>
		protected bool m_abortFix;

		protected SimplyCorruptedRecordsChecker m_corruptedChecker;
		protected SimplyOrphanedRecordsChecker m_orphanedChecker;
		/// <summary>
		/// Result of the second orphan check, made after the first fixes. It is reported, but
		/// neither the fix prompt nor CanMarkTableFixed reads it.
		/// </summary>
		protected SimplyOrphanedRecordsChecker m_orphanedChecker2;

		/// <summary>
		/// Adds six progress steps. CheckRecords increments twice and FixRecords four times, or
		/// FixRecords lowers the maximum by four when fixing is declined. For example, a base of 10
		/// gives 16.
		/// </summary>
		protected override int NumberOfTasks
		{
			get
			{
				// Corrupted
				// Orphaned
				// Verify Pass 2 and Fix for Orphaned Again
				return base.NumberOfTasks + 3 * 2;
			}
		}
		#endregion

		#region Initialization
		public AdvancedVerificationMode() : base() { }

		protected override bool Initialize(string dbPath)
		{
			bool bAllValid = true;

			bAllValid &= base.Initialize(dbPath);

			// Earlier results and the abort flag are cleared only when base initialization
			// succeeded; on failure the fields keep their previous values.
			if (bAllValid)
			{
				m_corruptedChecker = null;
				m_orphanedChecker = null;
				m_orphanedChecker2 = null;
				m_abortFix = false;
			}

			return bAllValid;
		}

		protected override bool DoVerificationTasks(bool prevResult)
		{
			bool bAllValid = prevResult;

			// do the previous ones first
			bAllValid = base.DoVerificationTasks(prevResult);

			// then our own list
			bAllValid = CheckRecords(bAllValid);
			// FixRecords runs even when the checks reported failure. It still prompts and advances
			// progress, but it skips each fix step while bAllValid is false.
			bAllValid = FixRecords(bAllValid);

			return bAllValid;
		}

		protected override Reporter CreateReporter()
		{
			return new AdvancedReporter();
		}

		protected override void AddCheckersToReport(Reporter reporter)
		{
			base.AddCheckersToReport(reporter);
			// All three checkers are added after the base ones, including the second orphan pass.
			reporter.AddCheckerToReport(m_corruptedChecker);
			reporter.AddCheckerToReport(m_orphanedChecker);
			reporter.AddCheckerToReport(m_orphanedChecker2);
		}

		protected override void DisplaySummary(bool prevResults)
		{
			if (m_abortFix) return;
			base.DisplaySummary(prevResults);
		}

		protected bool PromptToFixRecords()
		{
			// Only the first-pass checkers are summarized, because the prompt comes before any fix
			// runs. Returns true when the user agrees to fix.
			Reporter summaryReporter = new AdvancedReporter();
			summaryReporter.AddCheckerToReport(m_corruptedChecker);
			summaryReporter.AddCheckerToReport(m_orphanedChecker);
			m_abortFix = !summaryReporter.PromptToFixErrors();

			return !m_abortFix;
		}

		protected override bool CanMarkTableFixed()
		{
			if (base.CanMarkTableFixed()) return true;
			
			// Otherwise the table can be marked fixed only if a first-pass checker both found
			// problems and fixed some of them.
			if (m_corruptedChecker.HasProblemsToFix
				&& m_corruptedChecker.HasFixedProblems)
			{
				return true;
			}
			if (m_orphanedChecker.HasProblemsToFix
				&& m_orphanedChecker.HasFixedProblems)
			{
				return true;
			}

			return false;
		}
		#endregion

		#region Task Fix Helpers
		private bool CheckRecords(bool prevResult)
		{
			bool bAllCheck = prevResult;

			//
			// CHECKER
			//
			UpdateProgressName(ROOTRESSTRINGS.VERIFICATION_VERIFY);
			if (bAllCheck)
			{
				m_corruptedChecker = VerificationEngine.Instance.CheckCorruptedRecords(this.DbEngine);
			}
			// Progress advances even when a check is skipped, keeping the count in step with
			// NumberOfTasks.
			IncrementProgressCount(1);
			if (bAllCheck)
			{
				m_orphanedChecker = VerificationEngine.Instance.CheckOrphanedRecords(this.DbEngine);
			}
			IncrementProgressCount(1);

			return bAllCheck;
		}

		private bool FixRecords(bool prevResult)
		{
			bool bAllValid = prevResult;
			// In silent mode the fixes proceed without asking; PromptToFixRecords is evaluated
			// only when NonSilentMode is true.
			if (!NonSilentMode || PromptToFixRecords())
			{
				//
				// FIX
				//
				UpdateProgressName(ROOTRESSTRINGS.VERIFICATION_FIX);
				// Each fix runs only while every earlier step succeeded. The first false skips the
				// rest, but progress still advances.
				if (bAllValid)
				{
					bAllValid &= VerificationEngine.Instance.FixCorruptedRecords(m_corruptedChecker);
				}
				IncrementProgressCount(1);
				if (bAllValid)
				{
					bAllValid &= VerificationEngine.Instance.FixOrphanedRecords(m_orphanedChecker);
				}
				IncrementProgressCount(1);

				// revalidate the orphaned records and fix the newly orphaned ones
				//
				// CHECKER
				//
				UpdateProgressName(ROOTRESSTRINGS.VERIFICATION_VERIFY);
				if (bAllValid)
				{
					m_orphanedChecker2 = VerificationEngine.Instance.CheckOrphanedRecords(this.DbEngine);
				}
				IncrementProgressCount(1);
				//
				// FIX
				//
				if (bAllValid)
				{
					bAllValid &= VerificationEngine.Instance.FixOrphanedRecords(m_orphanedChecker2);
				}
				IncrementProgressCount(1);
			}
			else
			{
				// The four increments of the fix branch will not happen, so the maximum is lowered
				// by four to match.
				DecrementProgressMax(2*2);
				// Declining fails the run, so the backup is discarded and the company is left as
				// it was.
				bAllValid = false;
			}

			return bAllValid;
		}
		#endregion
	}
	#endregion
}
