using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Base of the database engines: the connection and transaction of one company, the
	/// engine's own SQL, schema and security operations, and the backup model through BackupItem.
	/// </summary>
	abstract class DbEngine
	{
		#region Constants

		/// <summary>
		/// Added to a company's name to name its backup company beside it.
		/// </summary>
		public const string BACKUP_SUFFIX = "_Backup";

		#endregion

		#region Members

		private string m_dbPath;
		private string m_userName;
		private string m_password;
		private bool m_isExclusive;
		private DbFiles m_dbFiles;
		private IDbConnection m_connection;
		private IDbTransaction m_transaction;
		private BackupItem m_backupItem;
		private DbEngine m_backupCopy;

		#endregion

		#region Construction

		protected DbEngine() : this("", "", "", false)
		{
		}

		protected DbEngine(string dbPath, string userName, string password, bool isExclusive)
		{
			m_dbPath = dbPath;
			m_userName = userName;
			m_password = password;
			m_isExclusive = isExclusive;
		}

		#endregion

		#region Properties

		public string DbPath
		{
			get { return m_dbPath; }
		}

		public string UserName
		{
			get { return m_userName; }
		}

		public string Password
		{
			get { return m_password; }
		}

		public bool IsExclusive
		{
			get { return m_isExclusive; }
		}

		/// <summary>
		/// The files that make up the company, created on first use.
		/// </summary>
		public DbFiles DbFiles
		{
			get
			{
				if (m_dbFiles == null)
					m_dbFiles = CreateDbFiles(m_dbPath);
				return m_dbFiles;
			}
		}

		public IDbConnection Connection
		{
			get { return m_connection; }
		}

		public IDbTransaction Transaction
		{
			get { return m_transaction; }
		}

		/// <summary>
		/// An engine on the copy made by the last Backup, or null when there is none.
		/// </summary>
		public DbEngine BackupCopy
		{
			get { return m_backupCopy; }
		}

		#endregion

		#region Connection

		protected abstract IDbConnection CreateConnection();
		protected abstract string BuildConnectionString();
		protected abstract DbFiles CreateDbFiles(string path);
		public abstract void ClearConnection();

		/// <summary>
		/// Opens the connection unless it is open. A failure is logged and gives false.
		/// </summary>
		public virtual bool OpenConnection()
		{
			if (m_connection != null && m_connection.State == ConnectionState.Open)
				return true;

			try
			{
				m_connection = CreateConnection();
				m_connection.ConnectionString = BuildConnectionString();
				m_connection.Open();
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				m_connection = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Closes the connection, discarding a transaction left open.
		/// </summary>
		public virtual void CloseConnection()
		{
			if (m_transaction != null)
				DiscardTransaction();

			if (m_connection != null)
			{
				m_connection.Close();
				m_connection = null;
			}
		}

		public virtual void BeginTransaction()
		{
			m_transaction = m_connection.BeginTransaction();
		}

		public virtual void CommitTransaction()
		{
			if (m_transaction != null)
			{
				m_transaction.Commit();
				m_transaction = null;
			}
		}

		/// <summary>
		/// Rolls back the open transaction, if any. A failed rollback is logged.
		/// </summary>
		public virtual void DiscardTransaction()
		{
			if (m_transaction != null)
			{
				try
				{
					m_transaction.Rollback();
				}
				catch (Exception e)
				{
					LogManager.Instance.LogEngine.WriteException(e);
				}
				m_transaction = null;
			}
		}

		#endregion

		#region Database

		public abstract bool RepairDb();
		public abstract bool ExecuteCommand(string sqlStatement);
		public abstract SqlBuilder GetSqlBuilder();
		public abstract List<string> GetTableList();
		public abstract List<DbTableConstraint> GetTableConstraints(string tableName);
		public abstract DbSecurity GetTableSecurity(string tableName);
		public abstract bool SetTableSecurity(DbSecurity security);
		public abstract DbDataAdapter GetDataAdapter(string sqlStatement);
		public abstract DbDataAdapter GetDataAdapterForTable(string tableName);
		public abstract DbDataAdapter GetDataAdapterForTable(string tableName, string sqlStatement);
		public abstract bool ModifyUniqueConstraint(string tableName, UniqueConstraint constraint);

		/// <summary>
		/// Creates a table with the columns and keys of the DataTable.
		/// </summary>
		public virtual bool CreateTable(DataTable table)
		{
			return ExecuteCommand(GetSqlBuilder().BuildCreateTableSqlString(table));
		}

		public virtual bool AddUniqueConstraint(string tableName, UniqueConstraint constraint)
		{
			return ExecuteCommand(GetSqlBuilder().BuildAddConstraintSqlString(tableName, constraint));
		}

		public virtual bool DropUniqueConstraint(string tableName, string constraintName)
		{
			return ExecuteCommand(GetSqlBuilder().BuildDropConstraintSqlString(tableName, constraintName));
		}

		#endregion

		#region Backup

		/// <summary>
		/// Releases the company and copies all its files to a backup company beside it.
		/// </summary>
		/// <returns>True when the copy is whole.</returns>
		public virtual bool Backup()
		{
			CloseConnection();
			ClearConnection();

			string directory = Path.GetDirectoryName(Path.GetFullPath(DbPath));
			string backupPath = Path.Combine(directory, Path.GetFileNameWithoutExtension(DbPath) +
				BACKUP_SUFFIX + Path.GetExtension(DbPath));
			DbFiles backupFiles = CreateDbFiles(backupPath);

			backupFiles.Delete();
			if (!DbFiles.CopyTo(backupFiles))
			{
				backupFiles.Delete();
				return false;
			}

			LogManager.Instance.LogEngine.WriteDbOperation(LogEngine.LogDbOperation.Backup, DbPath, backupPath);
			m_backupItem = new BackupItem(DbFiles, backupFiles);
			m_backupCopy = DbManager.Instance.GetDbEngine(backupPath, UserName, Password, IsExclusive);
			return true;
		}

		/// <summary>
		/// Copies the backup's files back over the original, and removes the backup when told.
		/// </summary>
		public virtual bool Restore(bool removeBackup, ProgressTracker progress)
		{
			if (m_backupItem == null)
				return false;

			progress.AddProgress(Path.GetFileName(DbPath), 1, false);
			CloseConnection();
			ClearConnection();
			m_backupCopy.CloseConnection();
			m_backupCopy.ClearConnection();

			bool result = m_backupItem.OriginalFiles.Delete() &&
				m_backupItem.BackupFiles.CopyTo(m_backupItem.OriginalFiles);
			if (result)
				LogManager.Instance.LogEngine.WriteDbOperation(LogEngine.LogDbOperation.Restore,
					m_backupItem.BackupFiles.DbPath, DbPath);
			progress.UpdateProgress(1);
			progress.RemoveProgress();

			if (result && removeBackup)
				RemoveBackup();
			return result;
		}

		/// <summary>
		/// Deletes the copy made by Backup.
		/// </summary>
		public virtual bool RemoveBackup()
		{
			if (m_backupItem == null)
				return false;

			m_backupCopy.CloseConnection();
			m_backupCopy.ClearConnection();
			bool result = m_backupItem.BackupFiles.Delete();
			LogManager.Instance.LogEngine.WriteDbOperation(LogEngine.LogDbOperation.Remove,
				m_backupItem.BackupFiles.DbPath);
			m_backupItem = null;
			m_backupCopy = null;
			return result;
		}

		#endregion
	}
}
