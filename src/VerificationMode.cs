/*
 * Runs one verify-and-fix pass over a database as a fixed sequence that subclasses fill in.
 * VerifyFixDatabase opens the engine through Initialize, puts up a progress bar sized by
 * NumberOfTasks, then threads a single result through PreVerificationTasks, DoVerificationTasks
 * and PostVerificationTasks, each receiving the previous outcome. The post step shows a
 * reporter-built summary only in non-silent mode. SimplyDbNxtPIds separately names a table and its
 * columns.
 */
namespace Simply.Conversion.Verification
{
    using System;
    using System.Windows.Forms;

    #region Verification Modes

    abstract class VerificationMode
    {
        DbEngine m_dbEngine;
        string m_password;
        bool m_nonSilentMode;

        public VerificationMode()
        {
            m_dbEngine = null;
            m_nonSilentMode = false;
        }

        // Making sure only this VerificationMode can modify it
        protected DbEngine DbEngine
        {
            get { return m_dbEngine; }
            private set { m_dbEngine = value; }
        }

        // Making sure only this VerificationMode can modify it
        protected bool NonSilentMode
        {
            get { return m_nonSilentMode; }
            private set { m_nonSilentMode = value; }
        }

        protected abstract int NumberOfTasks { get; }

        protected abstract Reporter CreateReporter();
        protected abstract void AddCheckersToReport(Reporter reporter);

        /// <summary>
        /// When Initialize returns false the method returns before any progress is added, so no
        /// RemoveProgress is needed on that path.
        /// </summary>
        public bool VerifyFixDatabase(string dbPath, string password, bool nonSilentMode)
        {
            // Kept in a field because Initialize reads it when it opens the engine.
            m_password = password;
            NonSilentMode = nonSilentMode;

            if (!Initialize(dbPath))
                return false;

            VerificationEngine.Instance.Progress.AddProgress(
                Simply.Conversion.Verification.Resources.Strings.VERIFICATION_LOADING,
                NumberOfTasks, false);

            bool result = true;

            // Each step gets the previous result, so a false from an earlier step reaches the
            // later ones; the base steps return it unchanged.
            result = PreVerificationTasks(result);
            result = DoVerificationTasks(result);
            result = PostVerificationTasks(result);

            VerificationEngine.Instance.Progress.RemoveProgress();

            return result;
        }

        protected virtual bool Initialize(string dbPath)
        {
            // The engine is opened only on the first call; later calls reuse it, and this base
            // Initialize does not use a password passed then.
            if (DbEngine == null)
            {
                DbEngine = DbManager.Instance.GetDbEngine(dbPath, DbManager.DEFAULT_USERNAME, m_password, false);
                SimplyVersionInfo versionInfo = new SimplyVersionInfo();
                // The path, version and country line is logged only when SetVersion succeeds.
                if (versionInfo.SetVersion(DbEngine))
                    LogManager.Instance.LogEngine.WriteRawLine(String.Format("{0}:{1}:{2}", dbPath, versionInfo.Version, versionInfo.Country));
            }

            return true;
        }

        protected virtual bool PreVerificationTasks(bool prevResult)
        {
            return prevResult;
        }

        protected virtual bool DoVerificationTasks(bool prevResult)
        {
            return prevResult;
        }

        protected virtual bool PostVerificationTasks(bool prevResult)
        {
            if (NonSilentMode)
                DisplaySummary(prevResult);

            return prevResult;
        }

        /// <summary>
        /// The subclass supplies the reporter and decides which checkers it lists; prevResult is
        /// not read here.
        /// </summary>
        protected virtual void DisplaySummary(bool prevResult)
        {
            Reporter reporter = CreateReporter();
            AddCheckersToReport(reporter);
            reporter.DisplayErrorReport();
        }

        protected void UpdateProgressName(string newName)
        {
            VerificationEngine.Instance.Progress.UpdateProgressName(newName);
        }

        protected void IncrementProgressCount(int count)
        {
            VerificationEngine.Instance.Progress.UpdateProgress(count);
        }

        protected void DecrementProgressMax(int count)
        {
            VerificationEngine.Instance.Progress.UpdateProgressMax(count);
        }
    }

    #endregion

    class SimplyDbNxtPIds : DbTable
    {
        /// <summary>
        /// Values run from 0 to 5 in the same order as the field-name constants below.
        /// </summary>
        public enum Fields
        {
            Id = 0,
            ASDate,
            ASTime,
            ASUserId,
            ASOrgId,
            NextId,
        }

        public const string TABLE_NAME = "tNxtPIds";

        public const string FIELD_ID = "lId";

        public const string FIELD_AUDITSTAMP_DATE = "dtASDATE";
        public const string FIELD_AUDITSTAMP_TIME = "tmASTime";
        public const string FIELD_AUDITSTAMP_USERID = "sASUserId";
        public const string FIELD_AUDITSTAMP_ORGID = "sASOrgId";

        public const string FIELD_NEXTID = "lNextId";

        public SimplyDbNxtPIds() : base(TABLE_NAME)
        {
        }
    }
}
