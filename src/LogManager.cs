/*
 * Keeps one LogEngine for the program, created along with the single instance under a lock.
 * StartLog opens the log file in the program's startup folder and writes the current date and time
 * first, and EndLog closes it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// Owns the one LogEngine of the program and the log file, DbVerifier.log beside the
	/// program, which each run begins anew.
	/// </summary>
	sealed class LogManager
	{
		#region Constants
		public const string LOG_FILE_NAME = "DbVerifier.log";
		#endregion

		#region Singleton
		private static LogManager m_instance = null;
		private static readonly Object m_lock = new Object();

		private LogManager()
		{
			m_logEngine = new LogEngine();
		}

		public static LogManager Instance
		{
			get
			{
				lock (m_lock)
				{
					if (m_instance == null)
						m_instance = new LogManager();
					return m_instance;
				}
			}
		}
		#endregion

		#region Members
		private LogEngine m_logEngine;
		#endregion

		#region Properties
		public LogEngine LogEngine
		{
			get { return m_logEngine; }
		}

		public string LogFilePath
		{
			get { return Path.Combine(Application.StartupPath, LOG_FILE_NAME); }
		}
		#endregion

		#region Methods
		public void StartLog()
		{
			m_logEngine.StartLog(LogFilePath);
			// The date and time become the first line written after the file is opened, marking
			// when the run began.
			m_logEngine.WriteRawLine(DateTime.Now.ToString());
		}

		public void EndLog()
		{
			m_logEngine.EndLog();
		}
		#endregion
	}
}
