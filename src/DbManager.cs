using System;
using System.IO;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Chooses the database engine for a company file.
	/// </summary>
	sealed class DbManager
	{
		#region Constants

		/// <summary>
		/// The account used when none is given.
		/// </summary>
		public const string DEFAULT_USERNAME = "sysadmin";
		public const string DEFAULT_PASSWORD = "";

		public const string COMPANY_EXTENSION = ".SAI";

		#endregion

		#region Singleton

		private static DbManager m_instance = null;
		private static readonly Object m_lock = new Object();

		private DbManager()
		{
		}

		public static DbManager Instance
		{
			get
			{
				lock (m_lock)
				{
					if (m_instance == null)
						m_instance = new DbManager();
					return m_instance;
				}
			}
		}

		#endregion

		#region Methods

		public DbEngine GetDbEngine(string dbPath, bool isExclusive)
		{
			return GetDbEngine(dbPath, DEFAULT_USERNAME, DEFAULT_PASSWORD, isExclusive);
		}

		/// <summary>
		/// A company whose data folder exists is a MySQL company; any other file is an Access
		/// company file.
		/// </summary>
		public DbEngine GetDbEngine(string dbPath, string userName, string password, bool isExclusive)
		{
			if (IsMySqlCompany(dbPath))
				return new MySqlDbEngine(dbPath, userName, password, isExclusive);

			return new OleDbEngine(dbPath, userName, password, isExclusive);
		}

		/// <summary>
		/// True when the path names a company file, NAME.SAI.
		/// </summary>
		public bool IsFileValid(string dbPath)
		{
			return File.Exists(dbPath) && String.Compare(Path.GetExtension(dbPath), COMPANY_EXTENSION, true) == 0;
		}

		private bool IsMySqlCompany(string dbPath)
		{
			try
			{
				return Directory.Exists(new MySqlFiles(dbPath).FullFolderFilePath);
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion
	}
}
