using System;
using System.Windows.Forms;
using Simply.Conversion.Verification.Resources;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// The SimplyDBChecker class performs verification on a database
    /// to check that the schema is intact and can be accessed by the
    /// data engine. If the schema is not valid, then an attempt will
    /// be made to repair the database schema.
    /// </summary>
    class SimplyDbChecker : SimplyChecker
    {
        #region Members
        /// <summary>
        /// Indicates if the database has been corrupted, and is used
        /// to determine if the database has problems that will not
        /// allow verification to continue on it's own.
        /// </summary>
        private bool m_isDbCorrupted;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs a SimplyDbChecker class.
        /// </summary>
        public SimplyDbChecker()
        {
            m_isDbCorrupted = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the name of the SimplyDBChecker class.
        /// </summary>
        public override string CheckerName
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Returns whether the database is corrupted, and there is nothing
        /// else the SimplyDbChecker can do to fix the situation.
        /// </summary>
        /// <remarks>
        /// HasFixedProblems should expose exactly the same functionality
        /// if the corruption could be repaired, whereas this should expose
        /// the functionality if you need assertion and exceptions.
        /// There is probably no useful reason to call this then HasFixedProblems.
        /// </remarks>
        public override bool HasProblemsToFix
        {
            get
            {
                return m_isDbCorrupted;
            }
        }

        /// <summary>
        /// This checker can be used with any database engine.
        /// </summary>
        /// <param name="dbEngine">The database to be verified</param>
        /// <returns>Always returns <code>true</code>.</returns>
        public override bool IsValidForEngine(DbEngine dbEngine)
        {
            return true;
        }

        /// <summary>
        /// This method is used to load and check that the database schema
        /// has no corruption, and all tables exist as specified. This
        /// method also is responsible to attempt to repair the schema
        /// if possible (there is corrupted schema).
        /// </summary>
        /// <param name="dbEngine">The database engine to be verified for schema</param>
        /// <param name="nonSilentMode">Indicates whether dialog prompts
        /// will be asked of the user</param>
        /// <returns>Returns a SimplySchemaXml object containing the database
        /// schema checked.</returns>
        public SimplySchemaXml LoadSchema(DbEngine dbEngine, bool nonSilentMode)
        {
            SimplySchemaXml dataSchema = null;
            try
            {
                dataSchema = new SimplySchemaXml();
                dataSchema.LoadSchemaXml(dbEngine);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogEngine.WriteException(e);
                dataSchema = null;
            }

            if (dataSchema == null)
            {
                // The database is marked corrupted before asking the user, so HasProblemsToFix
                // stays true even if the repair is declined or fails.
                m_isDbCorrupted = true;

                // Ask the user if the database should be repaired.
                if (!nonSilentMode || System.Windows.Forms.MessageBox.Show(Strings.PROMPT_REPAIR_DB,
                    Strings.ERROR_TITLE, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Try to repair the db and reload its schema
                    if (dbEngine.RepairDb())
                    {
                        try
                        {
                            dataSchema = new SimplySchemaXml();
                            dataSchema.LoadSchemaXml(dbEngine);
                        }
                        catch (Exception e)
                        {
                            LogManager.Instance.LogEngine.WriteException(e);
                            dataSchema = null;
                        }
                        // This is set whenever RepairDb reports success, even if reloading the
                        // schema then fails and null is returned.
                        this.HasFixedProblems = true;
                    }
                }
            }
            // Null means the schema could not be loaded even after any repair that was tried.
            return dataSchema;
        }
        #endregion
    }
}
