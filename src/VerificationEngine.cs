/*
 * Central entry point for every verify and fix step, reached through a lazily created,
 * lock-guarded singleton that also owns the progress tracker. Each Check or Compare method logs a
 * begin line and indents. It builds a checker, runs it only when it accepts the engine, and logs
 * any exception instead of throwing. It then unindents, logs an end line, saves the log and
 * returns the checker. The matching Fix method takes that checker back and returns true when
 * nothing needs fixing, false on an exception, otherwise the fixer's result.
 */
using System;
using System.Windows.Forms;

using ROOTRESSTRINGS = Simply.Conversion.Verification.Resources.Strings;

namespace Simply.Conversion.Verification
{
	#region VerificationEngine
	/// <summary>
	/// VerificationEngine used to provide an abstracted interface to do all verification and fixing
	/// </summary>
	sealed class VerificationEngine
	{
		public VerificationEngine()
		{
			// The engine owns one tracker at a time; TerminateProgressTracker swaps it for a new
			// one.
			m_progressTracker = new ProgressTracker();
		}

		#region Public Access
		public static VerificationEngine Instance
		{
			get
			{
				// Every access takes the lock, so concurrent first calls create only one instance,
				// and every later call returns that same one.
				lock (m_lock)
				{
					if (m_instance == null)
					{
						m_instance = new VerificationEngine();
					}

					return m_instance;
				}
			}
		}

		public ProgressTracker Progress
		{
			// Returns whichever tracker is current. A reference held across
			// TerminateProgressTracker still points at the ended tracker.
			get { return m_progressTracker; }
		}
		#endregion

		#region Private Members
		// singleton object
		private static VerificationEngine m_instance = null;
		/// <summary>
		/// Static and readonly, so every caller of Instance locks on the same object.
		/// </summary>
		private static readonly Object m_lock = new Object();
		// progress tracker for showing ui
		private ProgressTracker m_progressTracker;
		#endregion

		#region Helpful Shortcuts
		public void InitializeProgressTracker(Form ownerWindow, string title, int numLevels, bool showCancel)
		{
			// numLevels and showCancel go straight to the new dialog, which is attached to the
			// tracker before progress starts.
			ProgressDialog progressDialog = new ProgressDialog(ownerWindow, title, numLevels, showCancel);
			m_progressTracker.AttachDialog(progressDialog);
			this.Progress.StartProgress(); // Display the Progress Dialog after a certain delay
		}
		public void TerminateProgressTracker()
		{
			// Pairs with InitializeProgressTracker. Afterwards, Progress returns a new tracker
			// that has not been given a dialog.
			m_progressTracker.EndProgress();
			m_progressTracker = new ProgressTracker(); // we recreate it so that notify event is not double hooked. if not, displaydialog fails on invoke
		}
		#endregion

		#region Checker/Fix methods
		// We'll assume that we've selected a db engine, opened the db connection
		// and created the schema xml object by this point...
		public SimplySchemaComparer CompareSchema(SimplySchemaXml srcSchemaXml, SimplySchemaXml destSchemaXml, DbEngine dbEngine)
		{
			// The begin and end lines bracket an indented block, so each Indent here must be
			// matched by the Unindent below for later sections to line up.
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_SCHEMA));
			LogManager.Instance.LogEngine.Indent();

			SimplySchemaComparer schemaDifferences = new SimplySchemaComparer();
			if (schemaDifferences.IsValidForEngine(dbEngine)) // blocks out secured items change which we don't actually support for mysql
			{
				try
				{
					// Initialize and Compare are inside the try, so a failure is only logged. The
					// comparer is still returned, holding whatever state it reached.
					schemaDifferences.Initialize(srcSchemaXml, destSchemaXml);
					schemaDifferences.Compare();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_SCHEMA));
			// The log is saved at the end of every section, so each section's lines are written
			// out as soon as it finishes.
			LogManager.Instance.LogEngine.SaveLog();

			return schemaDifferences;
		}
		/// <summary>
		/// Returns true when there is nothing to fix, otherwise whatever FixDifferences returns.
		/// An exception is logged and returns false.
		/// </summary>
		public bool FixSchema(SimplySchemaComparer comparer, DbEngine dbEngine)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_SCHEMA));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				if (comparer.HasDifferences)
				{
					// The fixer is created by the comparer for this engine and is then handed that
					// same comparer.
					SimplySchemaXmlFixer fixer = comparer.CreateSchemaXmlFixer(dbEngine);
					bSuccess = fixer.FixDifferences(comparer);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_SCHEMA));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplySecurityChecker CheckSecurity(SimplySchemaXml srcSchemaXml, SimplySchemaXml destSchemaXml, DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_SECURITY));
			LogManager.Instance.LogEngine.Indent();

			SimplySecurityChecker securityDifferences = new SimplySecurityChecker();
			// Security differences are compared only when the checker accepts this engine;
			// otherwise the checker is returned without Compare having run.
			if (securityDifferences.IsValidForEngine(dbEngine))
			{
				try
				{
					securityDifferences.Initialize(srcSchemaXml, destSchemaXml);
					securityDifferences.Compare();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_SECURITY));
			LogManager.Instance.LogEngine.SaveLog();

			return securityDifferences;
		}
		/// <summary>
		/// Same contract as FixSchema: true when there are no differences, false when an
		/// exception was caught, otherwise whatever FixDifferences returns.
		/// </summary>
		public bool FixSecurity(SimplySecurityChecker checker, DbEngine dbEngine)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_SECURITY));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				// A null checker throws here inside the try, so the step is logged and reported as
				// false rather than propagating.
				if (checker.HasDifferences)
				{
					SimplySchemaXmlFixer fixer = checker.CreateSchemaXmlFixer(dbEngine);
					bSuccess = fixer.FixDifferences(checker);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_SECURITY));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplyDataDictComparer CompareDataDictionary(SimplySchemaXml srcSchemaXml, SimplySchemaXml destSchemaXml, DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_DATADICT));
			LogManager.Instance.LogEngine.Indent();

			SimplyDataDictComparer datadictDifferences = new SimplyDataDictComparer();
			// Same bracket-and-log pattern as the schema comparison, with the data dictionary
			// label in both log lines.
			if (datadictDifferences.IsValidForEngine(dbEngine))
			{
				try
				{
					datadictDifferences.Initialize(srcSchemaXml, destSchemaXml);
					datadictDifferences.Compare();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_DATADICT));
			LogManager.Instance.LogEngine.SaveLog();

			return datadictDifferences;
		}
		/// <summary>
		/// Returns true when the comparer has no differences, false when an exception is caught,
		/// otherwise the fixer's own result.
		/// </summary>
		public bool FixDataDictionary(SimplyDataDictComparer comparer, DbEngine dbEngine)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_DATADICT));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				if (comparer.HasDifferences)
				{
					SimplySchemaXmlFixer fixer = comparer.CreateSchemaXmlFixer(dbEngine);
					bSuccess = fixer.FixDifferences(comparer);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_DATADICT));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplyNxtPIdsComparer CompareNextPIds(SimplySchemaXml srcSchemaXml, SimplySchemaXml destSchemaXml, DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_NEXTPIDS));
			LogManager.Instance.LogEngine.Indent();

			SimplyNxtPIdsComparer nextpidDifferences = new SimplyNxtPIdsComparer();
			// An engine the next-id comparer does not accept yields a comparer on which Initialize
			// and Compare were never called.
			if (nextpidDifferences.IsValidForEngine(dbEngine))
			{
				try
				{
					nextpidDifferences.Initialize(srcSchemaXml, destSchemaXml);
					nextpidDifferences.Compare();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_NEXTPIDS));
			LogManager.Instance.LogEngine.SaveLog();

			return nextpidDifferences;
		}
		public bool FixNextPIds(SimplyNxtPIdsComparer comparer, DbEngine dbEngine)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_NEXTPIDS));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				// No fixer is created when there are no differences, so bSuccess stays true.
				if (comparer.HasDifferences)
				{
					SimplySchemaXmlFixer fixer = comparer.CreateSchemaXmlFixer(dbEngine);
					bSuccess = fixer.FixDifferences(comparer);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_NEXTPIDS));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplyCorruptedRecordsChecker CheckCorruptedRecords(DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_RECORDS_CORRUPTED));
			LogManager.Instance.LogEngine.Indent();

			// Record checkers receive the engine in their constructor and also test it with
			// IsValidForEngine. CheckRecords runs only when that test passes.
			SimplyCorruptedRecordsChecker resultsChecker = new SimplyCorruptedRecordsChecker(dbEngine);
			if (resultsChecker.IsValidForEngine(dbEngine))
			{
				try
				{
					resultsChecker.CheckRecords();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_RECORDS_CORRUPTED));
			LogManager.Instance.LogEngine.SaveLog();

			return resultsChecker;
		}
		public bool FixCorruptedRecords(SimplyCorruptedRecordsChecker checker)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_RECORDS_CORRUPTED));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				// Record checkers report pending work through HasRecordsToFix rather than
				// HasDifferences, and their fixer is built without an engine argument.
				if (checker.HasRecordsToFix)
				{
					SimplyRecordsFixer fixer = checker.CreateRecordsFixer();
					// AdvancedVerificationMode ANDs this result into its overall outcome, so a
					// false here makes it skip the later orphan steps.
					bSuccess = fixer.FixInvalidRecords(checker);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_RECORDS_CORRUPTED));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplyOrphanedRecordsChecker CheckOrphanedRecords(DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_RECORDS_ORPHANED));
			LogManager.Instance.LogEngine.Indent();

			// AdvancedVerificationMode calls this twice, and each call builds a new checker. The
			// second pass therefore checks the database as it stands after the first fixes.
			SimplyOrphanedRecordsChecker resultsChecker = new SimplyOrphanedRecordsChecker(dbEngine);
			if (resultsChecker.IsValidForEngine(dbEngine))
			{
				try
				{
					resultsChecker.CheckRecords();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, ROOTRESSTRINGS.VERIFICATION_RECORDS_ORPHANED));
			LogManager.Instance.LogEngine.SaveLog();

			return resultsChecker;
		}
		public bool FixOrphanedRecords(SimplyOrphanedRecordsChecker checker)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_RECORDS_ORPHANED));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				if (checker.HasRecordsToFix)
				{
					SimplyRecordsFixer fixer = checker.CreateRecordsFixer();
					// The fixer is given back the checker that created it, so it works from that
					// checker's findings.
					bSuccess = fixer.FixInvalidRecords(checker);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, ROOTRESSTRINGS.VERIFICATION_RECORDS_ORPHANED));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplyNullRecSqlChecker CheckNullRecSqlRecords(DbEngine dbEngine)
		{
			// This section's label is fixed text rather than a resource string, and the end line
			// below must use the same text.
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, "Null Records"));
			LogManager.Instance.LogEngine.Indent();

			SimplyNullRecSqlChecker resultsChecker = new SimplyNullRecSqlChecker(dbEngine);
			if (resultsChecker.IsValidForEngine(dbEngine))
			{
				try
				{
					resultsChecker.CheckRecords();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, "Null Records"));
			LogManager.Instance.LogEngine.SaveLog();

			return resultsChecker;
		}
		public bool FixNullRecSqlRecords(SimplyNullRecSqlChecker checker)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, "Null Records"));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				// Without records to fix, nothing runs and the method returns true; any exception
				// from the fixer is logged and returns false.
				if (checker.HasRecordsToFix)
				{
					SimplyRecordsFixer fixer = checker.CreateRecordsFixer();
					bSuccess = fixer.FixInvalidRecords(checker);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, "Null Records"));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public SimplyDuplicatedRecSqlChecker CheckDuplicatedRecSqlRecords(DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, "Duplicated Records"));
			LogManager.Instance.LogEngine.Indent();

			// Duplicated records follow the same check pattern: the section is logged and the
			// checker is returned whether or not CheckRecords ran or threw.
			SimplyDuplicatedRecSqlChecker resultsChecker = new SimplyDuplicatedRecSqlChecker(dbEngine);
			if (resultsChecker.IsValidForEngine(dbEngine))
			{
				try
				{
					resultsChecker.CheckRecords();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, "Duplicated Records"));
			LogManager.Instance.LogEngine.SaveLog();

			return resultsChecker;
		}

		public bool FixDuplicatedRecSqlRecords(SimplyDuplicatedRecSqlChecker checker)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, "Duplicated Records"));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				// A fixer is created only when the duplicate check found records; its result
				// becomes the method's result.
				if (checker.HasRecordsToFix)
				{
					SimplyRecordsFixer fixer = checker.CreateRecordsFixer();
					bSuccess = fixer.FixInvalidRecords(checker);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, "Duplicated Records"));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		public PaymentsBufferOverflowSqlChecker CheckPaymentOverflowRecords(DbEngine dbEngine)
		{
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_VERIFY, "Payment Overflow Records"));
			LogManager.Instance.LogEngine.Indent();

			// The payment overflow checker uses the same constructor-plus-IsValidForEngine gating
			// as the other record checkers.
			PaymentsBufferOverflowSqlChecker resultsChecker = new PaymentsBufferOverflowSqlChecker(dbEngine);
			if (resultsChecker.IsValidForEngine(dbEngine))
			{
				try
				{
					resultsChecker.CheckRecords();
				}
				catch (Exception ex)
				{
					LogManager.Instance.LogEngine.WriteException(ex);
				}
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_VERIFY, "Payment Overflow Records"));
			LogManager.Instance.LogEngine.SaveLog();

			return resultsChecker;
		}

		public bool FixPaymentOverflowRecords(PaymentsBufferOverflowSqlChecker checker)
		{
			bool bSuccess = true;
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_BEGIN, ROOTRESSTRINGS.VERIFICATION_FIX, "Payment Overflow Records"));
			LogManager.Instance.LogEngine.Indent();

			try
			{
				if (checker.HasRecordsToFix)
				{
					// The fixer's result is returned unchanged unless an exception replaces it
					// with false.
					SimplyRecordsFixer fixer = checker.CreateRecordsFixer();
					bSuccess = fixer.FixInvalidRecords(checker);
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.LogEngine.WriteException(ex);
				bSuccess = false;
			}
			LogManager.Instance.LogEngine.Unindent();
			LogManager.Instance.LogEngine.WriteRawLine(string.Format(ROOTRESSTRINGS.VERIFICATION_LOGSECTION_END, ROOTRESSTRINGS.VERIFICATION_FIX, "Payment Overflow Records"));
			LogManager.Instance.LogEngine.SaveLog();

			return bSuccess;
		}

		/// <summary>
		/// Records a completed verification by inserting today's date into tVerLog, first creating
		/// that table when it is missing. Both steps happen inside one transaction, and the method
		/// returns true only when the commit is reached.
		/// </summary>
		public bool MarkTableFixed(DbEngine dbEngine)
		{
			SimplyDbVerLog dbVerLogTable = new SimplyDbVerLog();

			string strSql;
			try
			{
				// The connection is opened here and closed in finally, so it is released whether
				// the insert commits or fails.
				dbEngine.OpenConnection();
				dbEngine.BeginTransaction();

				if (!dbVerLogTable.DoesTableExist(dbEngine))
				{
					if (!dbEngine.CreateTable(dbVerLogTable.TableSchema))
					{
						// A failed table creation is turned into an exception, so it takes the
						// same discard path and returns false.
						throw new Exception();
					}
				}
				SqlBuilder sqlBuilder = dbEngine.GetSqlBuilder();
				// The insert names a single column, dtLastRan, and gives it DateTime.Today, whose
				// time part is midnight, so only the date of the run is passed.
				strSql = sqlBuilder.BuildInsertValuesSqlString(
					"tVerLog",
					new string[] { "dtLastRan" },
					new object[] { DateTime.Today });
				dbEngine.ExecuteCommand(strSql);

				dbEngine.CommitTransaction();
			}
			catch (Exception)
			{
				// Any exception in the try discards the transaction and returns false; the
				// exception itself is not logged.
				dbEngine.DiscardTransaction();
				return false;
			}
			finally
			{
				dbEngine.CloseConnection();
			}

			return true;
		}
		#endregion
	}
	#endregion
}
