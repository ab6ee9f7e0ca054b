using System.Data.Common;

namespace Simply.Conversion.Verification
{
    /// <summary>
    /// Conversion login model class.
    /// </summary>
    internal class LoginModel
    {
        #region Data Members

        private string      m_dbPath;

        #endregion

        
        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dbPath">Path to the database.</param>
        public LoginModel(string dbPath)
        {
            m_dbPath = dbPath;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns <b>true</b> if password is a sysadmin password for a security.
        /// </summary>
        /// <param name="password">The sysadmin password.</param>
        public bool IsSysadminPassword(string password)
        {
            DbEngine dbEngine = DbManager.Instance.GetDbEngine(
                m_dbPath, "sysadmin", password, false);

            // Any connection failure gives false, so a wrong password looks the same as a missing
            // file or an unreachable database.
            if (dbEngine.OpenConnection())
            {
                dbEngine.CloseConnection();
                return true;
            }

            return false;
        }

        #endregion
    }
}
