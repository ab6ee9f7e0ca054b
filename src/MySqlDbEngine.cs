using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Xml.Schema;

using System.Windows.Forms;
using ADOX;

using MySql.Data.MySqlClient;

using Simply.ConnectionManagerServiceClient;
using Simply.ConnectionManagerService;

namespace Simply.Conversion.Verification
{
    internal class MySqlDbEngine : DbEngine
    {
        #region Constructors
        public MySqlDbEngine() : base() { }
        public MySqlDbEngine(string dbPath, string userName, string password, bool isExclusive):
            base(dbPath, userName, password, isExclusive) { }
        #endregion

        #region Properties
        private MySqlFiles MySqlFiles
        {
            get
            {
                return DbFiles as MySqlFiles;
            }
        }
        #endregion

        #region Connection
        public override void ClearConnection()
        {
            CloseClientConnection(MySqlFiles.FullFolderFilePath);
            return;
        }

        #endregion

        #region Database
        /// <summary>
        /// Always returns false; MySQL repair is not done through this engine.
        /// </summary>
        public override bool RepairDb()
        {
            // special handling for mysql to repair database in Verifier UI
            return false;

        }
        #endregion

        #region Execute Sql
        /// <summary>
        /// Runs an Insert, Update, Delete statement on the MySql database
        /// </summary>
        /// <param name="sqlStatement">Insert, Update, Delete style statement to be executed</param>
        /// <returns>Successful</returns>
        public override bool ExecuteCommand(string sqlStatement)
        {
            MySqlCommand sqlCommand = new MySqlCommand(sqlStatement, Connection as MySqlConnection);

            // When a transaction is open the command joins it, so a later rollback also undoes
            // this statement.
            MySqlTransaction trans = Transaction as MySqlTransaction;
            if (trans != null)
                sqlCommand.Transaction = trans;

            LogManager.Instance.LogEngine.WriteSqlStatement(LogEngine.LogSqlStatementType.Update, sqlStatement);

            try
            {
                // An empty statement is logged but not executed and still counts as success.
                if (sqlStatement.Length > 0)
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
            catch (MySqlException e)
            {
                LogManager.Instance.LogEngine.WriteException(e);
                return false;
            }
            catch (DbException e)
            {
                LogManager.Instance.LogEngine.WriteException(e);
                return false;
            }
            return true;
        }
        #endregion

        #region Schema
        public override SqlBuilder GetSqlBuilder()
        {
            return new MySqlBuilder();
        }
        #endregion

        public override List<string> GetTableList()
        {
            DbTable table = new DbCustomTable("Tables", "show tables;");

            DataSet tableData = new DataSet();

            // add to data set.
            if (table.AddToDataSet(this, tableData) != true)
                return null;

            if (tableData.Tables[0].Rows.Count > 0)
            {
                List<string> tableList = new List<string>(tableData.Tables[0].Rows.Count);
                foreach (DataRow row in tableData.Tables[0].Rows)
                {
                    tableList.Add(row[0] as string);
                }
                return tableList;
            }

            // Returns null both when there are no tables and when the query fails, so callers
            // cannot tell the two apart.
            return null;
        }

        public override List<DbTableConstraint> GetTableConstraints(string tableName)
        {
            // tableName is inserted into the SQL text unquoted.
            DbTable table = new DbCustomTable("Indexes", string.Format("show index from {0};", tableName));

            DataSet tableData = new DataSet();

            // add to data set.
            if (table.AddToDataSet(this, tableData) != true)
                return null;

            DataTable data = tableData.Tables[0];

            Dictionary<string, DbTableConstraint> constraints = new Dictionary<string, DbTableConstraint>();

            // Keeps each index in the order of its first appearance, because Dictionary
            // enumeration order is not guaranteed.
            List<string> constraintList = new List<string>();
            foreach (DataRow row in data.Rows)
            {
                string key = (string)row["Key_name"];
                // The Non_unique cast assumes the provider returns it as long.
                bool unique = ((long)row["Non_unique"] == 0);
                bool primary = (key == "PRIMARY");

                string columnName = (string)row["Column_name"];

                if (constraints.ContainsKey(key))
                {
                    // Columns are appended in row order; Seq_in_index is not used to sort them.
                    constraints[key].Columns.Add(columnName);
                }
                else
                {
                    constraintList.Add(key);
                    constraints.Add(key, new DbTableConstraint(key, unique, primary));
                    constraints[key].Columns.Add(columnName);
                }
            }

            List<DbTableConstraint> orderedConstraints = new List<DbTableConstraint>();
            foreach (string item in constraintList)
            {
                orderedConstraints.Add(constraints[item]);
            }
            return orderedConstraints;
        }

        /// <summary>
        /// Get table ACL.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override DbSecurity GetTableSecurity(string tableName)
        {
            return null;
        }

        public override bool SetTableSecurity(DbSecurity security)
        {
            return false;
        }


        #region DataAdapter
        /// <summary>
        /// Returns a DataAdapter to run the passed in select SQL
        /// </summary>
        /// <param name="sqlStatement">String of SQL to run</param>
        /// <returns>DataAdapter with .UpdateCommand, .InsertCommand, and .SelectCommand loaded</returns>
        public override DbDataAdapter GetDataAdapter(string sqlStatement)
        {
            LogManager.Instance.LogEngine.WriteSqlStatement(LogEngine.LogSqlStatementType.Query, sqlStatement);

            MySqlDataAdapter dataAdapter = new MySqlDataAdapter(sqlStatement, Connection as MySqlConnection);
            // Creating the builder ties it to the adapter, so insert, update and delete commands
            // come from the select statement.
            new MySqlCommandBuilder(dataAdapter);
            return dataAdapter;
        }


        /// <summary>
        /// Returns a DataAdapter to query the table specified
        /// </summary>
        /// <param name="tableName">Table name to create a DataAdapter for</param>
        /// <returns>DataAdapter with SelectCommand of 'select * from tableName'</returns>
        public override DbDataAdapter GetDataAdapterForTable(string tableName)
        {
            return GetDataAdapterForTable(tableName, string.Format("SELECT * FROM {0}", tableName));
        }


        /// <summary>
        /// Returns a DataAdapter to run the SQL and updating the changes in the DataSet back to the table specified
        /// </summary>
        /// <param name="tableName">Table to be updated</param>
        /// <param name="sqlStatement">SQL string used to query into the DataSet</param>
        /// <returns>DataAdapter with .UpdateCommand, .InsertCommand and .SelectCommand loaded</returns>
        public override DbDataAdapter GetDataAdapterForTable(string tableName, string sqlStatement)
        {
            MySqlDataAdapter dataAdapter = new MySqlDataAdapter();

            // build the update, insert and delete commands
            new MySqlCommandBuilder(dataAdapter);
            // Maps the default "Table" name that Fill uses to tableName, so the filled DataTable
            // takes the real table name.
            dataAdapter.TableMappings.Add("Table", tableName);

            LogManager.Instance.LogEngine.WriteSqlStatement(LogEngine.LogSqlStatementType.Query, sqlStatement);

            MySqlCommand sqlCommand = new MySqlCommand(sqlStatement, Connection as MySqlConnection);
            dataAdapter.SelectCommand = sqlCommand;

            return dataAdapter;
        }
        #endregion


        #region unique constraints
        public override bool ModifyUniqueConstraint(string tableName, UniqueConstraint constraint)
        {
            // drop unique constraints first
            if (DropUniqueConstraint(tableName, constraint.ConstraintName) == false)
                return false;

            // add new unique constraints
            if (AddUniqueConstraint(tableName, constraint) == false)
                return false;

            return true;
        }
        #endregion

        #region ConnectionString
        protected override IDbConnection CreateConnection()
        {
            return new MySqlConnection();
        }


        protected override string BuildConnectionString()
        {
            string dbPath = MySqlFiles.FullFolderFilePath;
            // ConnectionManager provided the connection info to be used
            string hostName = "";
            string port = "";

            // skip connection string generation if UpdateTableWizard want to create exclusive connection.
            if (IsExclusive && PingConnection(dbPath) && IsServerRunning(dbPath))
            {
                return "";
            }

            // retrieve connection info
            GetConnectionInfo(dbPath, ref hostName, ref port);

            string connectionString = "Data Source={0};Database={1};User Id={2};Password={3};Port={4}";

            // The database name is always "Simply"; dbPath only selects which server the
            // connection manager resolves.
            return string.Format(connectionString, hostName, "Simply", UserName, Password, port);
        }
        #endregion

        protected override DbFiles CreateDbFiles(string path)
        {
                return new MySqlFiles(path);
        }

        #region ClientCommands
        //
        // Use this function to retrieve database connection info.
        //
        private bool GetConnectionInfo(string dbPath, ref string hostName, ref string port)
        {
            // communicate with the ConnectionManager
            Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient serviceClient = new
                Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient();

            ConnectionManagerError result = serviceClient.GetConnectionInfo(dbPath, ref hostName, ref port);

            return ConnectionManagerError.Success == result;
        }

        //
        // Ping service to see if it is avalable
        //
        private bool PingConnection(string dbPath)
        {
            Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient client = GetServiceClient(dbPath);

            if(client != null)
            {
                ConnectionManagerError result = client.Ping();

                CloseServiceClient(client);

                return (ConnectionManagerError.Success == result);
            }

            return false;
        }
        //
        // Check if server is running - this is different from client KeepAlive
        //
        private bool IsServerRunning(string dbPath)
        {
            Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient client = GetServiceClient(dbPath);

            if (client != null)
            {
                bool isServerRunning = false;

                ConnectionManagerError result = client.IsServerRunning(dbPath, ref isServerRunning);
                
                CloseServiceClient(client);

                // Both conditions are needed, because isServerRunning stays false when the call
                // fails.
                return isServerRunning && (ConnectionManagerError.Success == result);
            }

            return false;
        }
        //
        // Use this function to close client connection
        //
        private bool CloseClientConnection(string dbPath)
        {
            Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient client = GetServiceClient(dbPath);

            if (client != null)
            {
                // The connection manager closes the database server for this path; ClearConnection
                // ignores the result.
                ConnectionManagerError result = client.CloseDbServerByPath(dbPath, false);

                CloseServiceClient(client);

                return (ConnectionManagerError.Success == result);
            }

            return false;
        }
        //
        // NOTE: DO NOT FORGET TO CLOSE SERVICE USE @ref CloseServiceClient!!!
        //
        private Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient GetServiceClient(string dbPath)
        {
            Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient client = new
                Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient();

            client.RegisterChannels();

            string connectionString = "";

            ConnectionManagerError result = client.StartClient(dbPath, ref connectionString);

            if (result == ConnectionManagerError.Success)
                return client;

            client.UnregisterChannels();
            return null;
        }

        private void CloseServiceClient(Simply.ConnectionManagerServiceClient.ConnectionManagerServiceClient client)
        {
            client.UnregisterChannels();
        }
        #endregion
    }
}
