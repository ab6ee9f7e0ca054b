/*
 * Runs a fixed sequence of verification steps against one database and repairs what it finds.
 * Initialize loads a reference schema; DoVerificationTasks then runs CheckSchema, FixSchema,
 * CheckData and FixData in that order, each passing a boolean result forward so that once it is
 * false the later steps skip their engine calls but still advance progress. Check steps store
 * checker and comparer objects in fields, and fix steps hand those same objects back to the
 * VerificationEngine singleton. After the run the checkers go to a BasicReporter, and the table is
 * marked fixed when some checker both had problems and fixed them.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;

using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Basic verification mode class.
    /// </summary>
    internal class BasicVerificationMode : VerificationMode
    {
        #region Data Members

        /// <summary>
        /// Reference schema loaded in Initialize; each check step compares it with the schema read
        /// back from the database.
        /// </summary>
        private SimplySchemaXml              m_srcSchemaXml;

        private SimplyDbChecker              m_dbChecker;
        private SimplySchemaComparer         m_schemaComparer;
        private SimplySecurityChecker        m_securityChecker;
        private SimplyDataDictComparer       m_dataDictComparer;
        private SimplyNxtPIdsComparer        m_nxtPIdsComparer;
        /// <summary>
        /// The first checker runs in the schema phase before FixSchema; the second runs in the data
        /// phase, after FixSchema has changed the database.
        /// </summary>
        private SimplyNullRecSqlChecker      m_nullRecChecker1, m_nullRecChecker2;
        private SimplyDuplicatedRecSqlChecker m_duplicatedChecker;
        private PaymentsBufferOverflowSqlChecker m_paymentOverflowChecker;

        #endregion


        #region Constructor

        /// <summary>
        /// Class constructor. 
        /// </summary>
        public BasicVerificationMode()
        {}

        #endregion


        #region VerificationMode Members

        protected override int NumberOfTasks
        {
            get { return 10; }
        }

        protected override bool Initialize(string dbPath)
        {
            bool result = true;

            // The base class runs first, and DbEngine used below comes from it.
            result &= base.Initialize(dbPath);

            if (result)
            {
                // Clearing every field means a step skipped in this run leaves null rather than a
                // checker from an earlier run.
                m_srcSchemaXml        = null;
                m_dbChecker           = null;
                m_schemaComparer      = null;
                m_securityChecker     = null;
                m_dataDictComparer    = null;
                m_nxtPIdsComparer     = null;
                m_nullRecChecker1     = null;
                m_nullRecChecker2     = null;
                m_duplicatedChecker   = null;
                m_paymentOverflowChecker = null;
            }

            if (result)
            {
                m_srcSchemaXml = new SimplySchemaXml();
            
                // A load failure makes Initialize return false before any verification task runs.
                result &= SimplySchemaXmlManager.Instance.LoadSchemaXml(
                    DbEngine, m_srcSchemaXml);

                if (!result && NonSilentMode)
                {
                    MessageBox.Show(Strings.ERROR_NOSCHEMA, 
                        Strings.ERROR_TITLE, MessageBoxButtons.OK);
                }
            }

            return result;
        }

        protected override bool DoVerificationTasks(bool prevResult)
        {
            bool result = prevResult;

            // Order matters: fix steps use the fields the preceding check step filled, and a false
            // result from any step turns the rest into progress-only passes.
            result = CheckSchema(result);
            result = FixSchema(result);
            result = CheckData(result);
            result = FixData(result);

            return result;
        }

        protected override bool PostVerificationTasks(bool prevResult)
        {
            // Marking happens only when every step returned true.
            if (prevResult && CanMarkTableFixed())
            {
                VerificationEngine.Instance.MarkTableFixed(DbEngine);
            }

            return base.PostVerificationTasks(prevResult);
        }

        /// <summary>
        /// Returns true as soon as any one checker both had problems to fix and fixed some;
        /// m_dbChecker is not consulted. Reached only after a fully true run, in which every field
        /// here was assigned, so none is null.
        /// </summary>
        protected virtual bool CanMarkTableFixed()
        {
            if (m_schemaComparer.HasProblemsToFix && m_schemaComparer.HasFixedProblems) return true;
            if (m_securityChecker.HasProblemsToFix && m_securityChecker.HasFixedProblems) return true;
            if (m_dataDictComparer.HasProblemsToFix && m_dataDictComparer.HasFixedProblems) return true;
            if (m_nxtPIdsComparer.HasProblemsToFix && m_nxtPIdsComparer.HasFixedProblems) return true;
            if (m_nullRecChecker1.HasProblemsToFix && m_nullRecChecker1.HasFixedProblems) return true;
            if (m_nullRecChecker2.HasProblemsToFix && m_nullRecChecker2.HasFixedProblems) return true;
            if (m_duplicatedChecker.HasProblemsToFix && m_duplicatedChecker.HasFixedProblems) return true;
            if (m_paymentOverflowChecker.HasProblemsToFix && m_paymentOverflowChecker.HasFixedProblems) return true;
            return false;
        }

        protected override Reporter CreateReporter()
        {
            return new BasicReporter();
        }

        /// <summary>
        /// Adds all nine checkers, m_dbChecker included, in a fixed order.
        /// </summary>
        protected override void AddCheckersToReport(Reporter reporter)
        {
            reporter.AddCheckerToReport(m_dbChecker);
            reporter.AddCheckerToReport(m_schemaComparer);
            reporter.AddCheckerToReport(m_securityChecker);
            reporter.AddCheckerToReport(m_dataDictComparer);
            reporter.AddCheckerToReport(m_nxtPIdsComparer);
            reporter.AddCheckerToReport(m_nullRecChecker1);
            reporter.AddCheckerToReport(m_nullRecChecker2);
            reporter.AddCheckerToReport(m_duplicatedChecker);
            reporter.AddCheckerToReport(m_paymentOverflowChecker);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Creates a new SimplyDbChecker on each call, so after the data phase m_dbChecker holds
        /// the second one. Returns null when prevResult is false, which callers treat as failure.
        /// </summary>
        private SimplySchemaXml LoadDbSchemaXml(bool prevResult)
        {
            // Pushes a one-step sub-progress, completes and removes it, then advances the outer
            // progress by one.
            VerificationEngine.Instance.Progress.UpdateProgressName(Strings.VERIFICATION_LOADING);
            VerificationEngine.Instance.Progress.AddProgress(Strings.VERIFICATION_SCHEMA, 1, false);

            SimplySchemaXml schemaXml = null;

            if (prevResult)
            {
                m_dbChecker = new SimplyDbChecker();
                schemaXml = m_dbChecker.LoadSchema(DbEngine, NonSilentMode);
            }

            VerificationEngine.Instance.Progress.UpdateProgress(1);
            VerificationEngine.Instance.Progress.RemoveProgress();
            VerificationEngine.Instance.Progress.UpdateProgress(1);

            return schemaXml;
        }

        private bool CheckSchema(bool prevResult)
        {
            bool result = prevResult;

            // A null schema, from a failed load or a false prevResult, forces the result to false.
            SimplySchemaXml destSchemaXml = LoadDbSchemaXml(result);
            if (destSchemaXml == null) result = false;

            UpdateProgressName(Strings.VERIFICATION_VERIFY);

            if (result)
            {
                // The three record checks run before the schema comparison, and FixSchema repairs
                // them in the same order.
                m_nullRecChecker1 = VerificationEngine.Instance.CheckNullRecSqlRecords(DbEngine);
            }

            if (result)
            {
                m_duplicatedChecker = VerificationEngine.Instance.CheckDuplicatedRecSqlRecords(DbEngine);
            }

            if (result)
            {
                m_paymentOverflowChecker = VerificationEngine.Instance.CheckPaymentOverflowRecords(DbEngine);
            }
            
            if (result)
            {
                // Compares the reference schema with the schema just read from the database.
                m_schemaComparer = VerificationEngine.Instance.CompareSchema(
                    m_srcSchemaXml, destSchemaXml, DbEngine);
            }
            
            IncrementProgressCount(1);

            return result;
        }

        private bool FixSchema(bool prevResult)
        {
            bool result = prevResult;

            UpdateProgressName(Strings.VERIFICATION_FIX);

            if (result)
            {
                // Each fix is attempted only while all earlier fixes succeeded; &= keeps a failure
                // sticky.
                result &= VerificationEngine.Instance.FixNullRecSqlRecords(m_nullRecChecker1);
            }

            if (result)
            {
                result &= VerificationEngine.Instance.FixDuplicatedRecSqlRecords(m_duplicatedChecker);
            }

            if (result)
            {
                result &= VerificationEngine.Instance.FixPaymentOverflowRecords(m_paymentOverflowChecker);
            }

            if (result)
            {
                // The structural schema fix runs last, after the record fixes.
                result &= VerificationEngine.Instance.FixSchema(m_schemaComparer, DbEngine);
            }

            IncrementProgressCount(1);

            return result;
        }

        private bool CheckData(bool prevResult)
        {
            bool result = prevResult;

            // The schema is read again here so the data comparisons see changes FixSchema made.
            SimplySchemaXml destSchemaXml = LoadDbSchemaXml(result);
            if (destSchemaXml == null) result = false;

            UpdateProgressName(Strings.VERIFICATION_VERIFY);

            if (result)
            {
                // Security, data dictionary and next-id comparisons all take both the reference
                // and the reloaded schema.
                m_securityChecker = VerificationEngine.Instance.CheckSecurity(
                    m_srcSchemaXml, destSchemaXml, DbEngine);
            }

            IncrementProgressCount(1);

            if (result)
            {
                m_dataDictComparer = VerificationEngine.Instance.CompareDataDictionary(
                    m_srcSchemaXml, destSchemaXml, DbEngine);
            }

            IncrementProgressCount(1);

            if (result)
            {
                m_nxtPIdsComparer = VerificationEngine.Instance.CompareNextPIds(
                    m_srcSchemaXml, destSchemaXml, DbEngine);
            }

            if (result)
            {
                // Null records are checked a second time, after the data-phase comparisons.
                m_nullRecChecker2 = VerificationEngine.Instance.CheckNullRecSqlRecords(DbEngine);
            }

            IncrementProgressCount(1);

            return result;
        }

        private bool FixData(bool prevResult)
        {
            bool result = prevResult;

            UpdateProgressName(Strings.VERIFICATION_FIX);

            if (result)
            {
                // Fixes follow the same order as the checks in CheckData.
                result &= VerificationEngine.Instance.FixSecurity(m_securityChecker, DbEngine);
            }
            IncrementProgressCount(1);

            if (result)
            {
                result &= VerificationEngine.Instance.FixDataDictionary(m_dataDictComparer, DbEngine);
            }

            IncrementProgressCount(1);

            if (result)
            {
                result &= VerificationEngine.Instance.FixNextPIds(m_nxtPIdsComparer, DbEngine);
            }

            if (result)
            {
                // Repairs null records found by the second checker, the last repair of the run.
                result &= VerificationEngine.Instance.FixNullRecSqlRecords(m_nullRecChecker2);
            }

            IncrementProgressCount(1);

            return result;
        }

        #endregion
    }
}
