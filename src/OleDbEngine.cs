/*
 * Serves an Access company file through a connection string built from the path, the account and
 * the exclusive flag; the same builder also names the compaction source and target and opens the
 * ADOX catalog. Commands and adapters run on whatever connection and transaction the base class
 * holds, so the caller opens the connection first. Schema reads instead open a closed connection
 * just for the read and close it afterward. Repair releases the file before compacting it and
 * putting the result in its place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The engine of an Access company file, through OLE DB with the Jet 4.0 provider; its
	/// security through ADOX and its repair through JRO.
	/// </summary>
	internal class OleDbEngine : DbEngine
	{
		#region Constants
		private const string PROVIDER = "Microsoft.Jet.OLEDB.4.0";
		#endregion

		#region Constructors
		public OleDbEngine() : base() { }
		public OleDbEngine(string dbPath, string userName, string password, bool isExclusive) :
			base(dbPath, userName, password, isExclusive) { }
		#endregion

		#region Connection
		/// <summary>
		/// The Jet provider exists only on Windows; elsewhere no OLE DB object is made, as
		/// Mono's throw again when they are finalized.
		/// </summary>
		protected override IDbConnection CreateConnection()
		{
			// OpenConnection catches this exception, logs it and returns false, so on Linux or
			// macOS every open fails quietly.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new PlatformNotSupportedException(String.Format("The {0} provider needs Windows.", PROVIDER));
			return new OleDbConnection();
		}

		/// <summary>
		/// OLE DB services are turned off, so that closing the connection releases the file.
		/// </summary>
		protected override string BuildConnectionString()
		{
			return BuildConnectionString(DbPath);
		}

		private string BuildConnectionString(string path)
		{
			// Exclusive engines lock the file with Share Exclusive; the others use Share Deny
			// None, which lets other processes keep the file open at the same time.
			return String.Format("Provider={0};Data Source={1};User ID={2};Password={3};Mode={4};OLE DB Services=-4",
				PROVIDER, path, UserName, Password, IsExclusive ? "Share Exclusive" : "Share Deny None");
		}

		protected override DbFiles CreateDbFiles(string path)
		{
			return new DbFiles(path);
		}

		/// <summary>
		/// For Jet, clearing is the same as closing; Backup and Restore call both in turn.
		/// </summary>
		public override void ClearConnection()
		{
			CloseConnection();
		}
		#endregion

		#region Database
		/// <summary>
		/// Compacts the file into a new one through JRO and puts it in the file's place.
		/// </summary>
		public override bool RepairDb()
		{
			// For a company at C:\Co\A.SAI the compacted copy goes to C:\Co\A.SAI.compact, beside
			// the file.
			string compactPath = DbPath + ".compact";
			try
			{
				// The file must be released before JRO can open it for compaction.
				ClearConnection();
				// A copy left over from an earlier run is removed first; File.Delete does nothing
				// when no file is there.
				File.Delete(compactPath);
				new JRO.JetEngine().CompactDatabase(BuildConnectionString(DbPath), BuildConnectionString(compactPath));
				// The original is deleted only once compaction has succeeded; if CompactDatabase
				// throws, the original stays and false is returned.
				File.Delete(DbPath);
				File.Move(compactPath, DbPath);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}
			LogManager.Instance.LogEngine.WriteDbOperation(LogEngine.LogDbOperation.Repair, DbPath);
			return true;
		}

		public override bool ExecuteCommand(string sqlStatement)
		{
			// The connection is not opened here, unlike GetSchemaTable, and the command joins any
			// transaction the caller began.
			OleDbCommand command = new OleDbCommand(sqlStatement, Connection as OleDbConnection);
			command.Transaction = Transaction as OleDbTransaction;

			LogManager.Instance.LogEngine.WriteSqlStatement(LogEngine.LogSqlStatementType.Update, sqlStatement);

			try
			{
				// An empty statement is logged but not run, and it counts as success; only
				// DbException is caught, so other errors reach the caller.
				if (sqlStatement.Length > 0)
					command.ExecuteNonQuery();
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
			return new OleDbSqlBuilder();
		}

		public override List<string> GetTableList()
		{
			// The fourth restriction is the table type, which leaves out system tables and views;
			// a null result passes on to the callers, who treat it as unreadable.
			DataTable tables = GetSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
			if (tables == null)
				return null;

			List<string> tableList = new List<string>();
			foreach (DataRow row in tables.Rows)
				tableList.Add((string)row["TABLE_NAME"]);
			return tableList;
		}

		/// <summary>
		/// The table's indexes, each with its columns in order.
		/// </summary>
		public override List<DbTableConstraint> GetTableConstraints(string tableName)
		{
			DataTable indexes = GetSchemaTable(OleDbSchemaGuid.Indexes, new object[] { null, null, null, null, tableName });
			if (indexes == null)
				return null;

			List<DbTableConstraint> constraints = new List<DbTableConstraint>();
			// Each row is one column of one index; sorting by name and position lets one pass
			// group them. For example, rows (PK,1,lId) and (PK,2,lSub) give one constraint with
			// columns lId then lSub.
			foreach (DataRow row in indexes.Select("", "INDEX_NAME, ORDINAL_POSITION"))
			{
				string name = (string)row["INDEX_NAME"];
				DbTableConstraint constraint = constraints.Find(item => item.Name == name);
				if (constraint == null)
				{
					constraint = new DbTableConstraint(name, (bool)row["UNIQUE"], (bool)row["PRIMARY_KEY"]);
					constraints.Add(constraint);
				}
				constraint.Columns.Add((string)row["COLUMN_NAME"]);
			}
			return constraints;
		}

		/// <summary>
		/// The rights of each group and user on the table, or null when they cannot be read.
		/// </summary>
		public override DbSecurity GetTableSecurity(string tableName)
		{
			try
			{
				ADOX.Catalog catalog = new ADOX.Catalog();
				// The catalog opens its own connection from the connection string, not the
				// engine's open connection.
				catalog.ActiveConnection = BuildConnectionString();
				DbSecurity security = new DbSecurity(tableName);
				foreach (ADOX.Principal group in catalog.Groups)
					security.AddGroupPermission(group.Name, (int)group.GetPermissions(tableName, ADOX.ObjectTypeEnum.adPermObjTable));
				foreach (ADOX.Principal user in catalog.Users)
					security.AddUserPermission(user.Name, (int)user.GetPermissions(tableName, ADOX.ObjectTypeEnum.adPermObjTable));
				return security;
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return null;
			}
		}

		public override bool SetTableSecurity(DbSecurity security)
		{
			try
			{
				ADOX.Catalog catalog = new ADOX.Catalog();
				catalog.ActiveConnection = BuildConnectionString();
				// adAccessSet replaces each principal's rights on the table rather than adding to
				// them; the first failure stops the loop and returns false, so principals handled
				// before it keep their new rights.
				foreach (KeyValuePair<string, int> rights in security.GroupRights)
					catalog.Groups.Find(group => group.Name == rights.Key).SetPermissions(security.TableName,
						ADOX.ObjectTypeEnum.adPermObjTable, ADOX.ActionEnum.adAccessSet, (ADOX.RightsEnum)rights.Value, ADOX.InheritTypeEnum.adInheritNone);
				foreach (KeyValuePair<string, int> rights in security.UserRights)
					catalog.Users.Find(user => user.Name == rights.Key).SetPermissions(security.TableName,
						ADOX.ObjectTypeEnum.adPermObjTable, ADOX.ActionEnum.adAccessSet, (ADOX.RightsEnum)rights.Value, ADOX.InheritTypeEnum.adInheritNone);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// A schema table of the provider, opening the connection for the time of the read when
		/// it is closed; null when it cannot be read.
		/// </summary>
		private DataTable GetSchemaTable(Guid schema, object[] restrictions)
		{
			// The connection is closed in finally only when this call opened it, so a caller's
			// open connection stays open.
			bool opened = Connection == null || Connection.State != ConnectionState.Open;
			if (opened && !OpenConnection())
				return null;
			try
			{
				return ((OleDbConnection)Connection).GetOleDbSchemaTable(schema, restrictions);
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return null;
			}
			finally
			{
				if (opened)
					CloseConnection();
			}
		}
		#endregion

		#region DataAdapter
		public override DbDataAdapter GetDataAdapter(string sqlStatement)
		{
			LogManager.Instance.LogEngine.WriteSqlStatement(LogEngine.LogSqlStatementType.Query, sqlStatement);

			OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sqlStatement, Connection as OleDbConnection);
			// The builder attaches itself to the adapter and supplies insert, update and delete
			// commands from the select, so the instance need not be kept.
			new OleDbCommandBuilder(dataAdapter);
			return dataAdapter;
		}

		public override DbDataAdapter GetDataAdapterForTable(string tableName)
		{
			return GetDataAdapterForTable(tableName, String.Format("SELECT * FROM {0}", tableName));
		}

		public override DbDataAdapter GetDataAdapterForTable(string tableName, string sqlStatement)
		{
			DbDataAdapter dataAdapter = GetDataAdapter(sqlStatement);
			// Fill names its result "Table" by default; this mapping gives the DataTable the
			// table's own name, which DbTable.AddToDataSet relies on.
			dataAdapter.TableMappings.Add("Table", tableName);
			return dataAdapter;
		}
		#endregion

		#region Unique Constraints
		public override bool ModifyUniqueConstraint(string tableName, UniqueConstraint constraint)
		{
			// If the drop fails, the add is not tried; both statements join any transaction the
			// caller began.
			return DropUniqueConstraint(tableName, constraint.ConstraintName) &&
				AddUniqueConstraint(tableName, constraint);
		}
		#endregion
	}
}
