/*
 * Holds the access rights of one named table, split into group and user dictionaries keyed by
 * name, and moves them to and from a DBRIGHTS table inside a DataSet. GetFromDataSet fills the
 * dictionaries from the rows whose TABLENAME matches, using the ISGROUP byte to pick the
 * dictionary. AddToDataSet creates the table from TableSchema if it is absent and appends one row
 * per entry. The Add methods replace an existing name, so each name appears once per dictionary.
 */
namespace Simply.Conversion.Verification
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    class DbSecurity
    {
        public const string TABLE_NAME = "DBRIGHTS";

        public const string FIELD_TABLENAME = "TABLENAME";

        public const string FIELD_ISGROUP = "ISGROUP";
        public const string FIELD_NAME = "NAME";
        public const string FIELD_RIGHTS = "RIGHTS";
        
        private string m_tableName;

        private Dictionary<string, int> m_groupRights;
        private Dictionary<string, int> m_userRights;

        public string TableName
        {
            get { return m_tableName; }
        }

        public Dictionary<string, int> GroupRights
        {
            get { return m_groupRights; }
        }

        public Dictionary<string, int> UserRights
        {
            get { return m_userRights; }
        }

        /// <summary>
        /// Returns a new empty table on every read, so each caller that adds it to a DataSet gets
        /// its own instance.
        /// </summary>
        public DataTable TableSchema
        {
            get {
                DataTable result = new DataTable(TABLE_NAME);
                result.Columns.Add(FIELD_TABLENAME, Type.GetType("System.String"));
                result.Columns.Add(FIELD_ISGROUP, Type.GetType("System.Byte"));
                result.Columns.Add(FIELD_NAME, Type.GetType("System.String"));
                result.Columns.Add(FIELD_RIGHTS, Type.GetType("System.Int32"));
                return result;
            }
        }

        public DbSecurity(string tableName)
        {
            m_tableName = String.Copy(tableName);

            m_groupRights = new Dictionary<string, int>();
            m_userRights = new Dictionary<string, int>();
        }

        /// <summary>
        /// Last call wins: a repeated group name replaces the stored permission instead of
        /// throwing.
        /// </summary>
        public void AddGroupPermission(string groupName, int permission)
        {
            if (m_groupRights.ContainsKey(groupName))
            {
                m_groupRights[groupName] = permission;
                return;
            }

            m_groupRights.Add(groupName, permission);
        }

        /// <summary>
        /// Same replace-on-duplicate rule as AddGroupPermission, applied to users.
        /// </summary>
        public void AddUserPermission(string userName, int permission)
        {
            if (m_userRights.ContainsKey(userName))
            {
                m_userRights[userName] = permission;
                return;
            }

            m_userRights.Add(userName, permission);
        }

        /// <summary>
        /// Returns false when the DataSet has no DBRIGHTS table or any row fails to load; entries
        /// read before a failure stay in the dictionaries.
        /// </summary>
        public bool GetFromDataSet(DataSet dataSet)
        {
            if (!dataSet.Tables.Contains(TABLE_NAME))
                return false;

            try
            {
                DataTable table = dataSet.Tables[TABLE_NAME];
                // Single quotes in the table name are doubled so the filter stays a valid literal,
                // e.g. O'Neil becomes 'O''Neil'.
                DataRow[] rows = table.Select(String.Format("{0} = '{1}'", FIELD_TABLENAME, m_tableName.Replace("'", "''")));
                foreach (DataRow row in rows)
                {
                    // Any ISGROUP value other than 1 is treated as a user row.
                    if ((byte)row[FIELD_ISGROUP] == 1)
                    {
                        // Dictionary.Add throws on a name already present, including one added
                        // earlier to this object, which lands in the catch and returns false.
                        m_groupRights.Add((string)row[FIELD_NAME], (int)row[FIELD_RIGHTS]);
                    }
                    else
                    {
                        m_userRights.Add((string)row[FIELD_NAME], (int)row[FIELD_RIGHTS]);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.LogEngine.WriteException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends rows and leaves any existing rows for this table in place. Only DbException is
        /// caught; other exceptions reach the caller.
        /// </summary>
        public bool AddToDataSet(DataSet dataSet)
        {
            try
            {
                if (!dataSet.Tables.Contains(TABLE_NAME))
                    dataSet.Tables.Add(TableSchema);

                DataTable dataTable = dataSet.Tables[TABLE_NAME];

                foreach (string groupname in m_groupRights.Keys)
                {
                    // Values follow TableSchema's column order: table name, group flag, name,
                    // rights.
                    dataTable.Rows.Add(new object[] { m_tableName, true, groupname, m_groupRights[groupname] });
                }
                foreach (string username in m_userRights.Keys)
                {
                    dataTable.Rows.Add(new object[] { m_tableName, false, username, m_userRights[username] });
                }
            }
            catch (DbException e)
            {
                LogManager.Instance.LogEngine.WriteException(e);
                return false;
            }
            return true;
        }
    }
}
