using System;
using System.Collections.Generic;
using System.IO;

namespace Simply.Conversion.Verification
{
	/// <summary>
	/// The files and folders that make up one company, so that they can be copied and
	/// deleted together; an Access company is its file alone.
	/// </summary>
	class DbFiles
	{
		#region Members

		private string m_dbPath;

		#endregion

		#region Construction

		public DbFiles(string dbPath)
		{
			m_dbPath = dbPath;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The path of the company file.
		/// </summary>
		public string DbPath
		{
			get { return m_dbPath; }
		}

		/// <summary>
		/// Full paths of every file and folder of the company.
		/// </summary>
		public virtual List<string> FilePaths
		{
			get { return new List<string> { Path.GetFullPath(m_dbPath) }; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies every file and folder to the matching place of another company.
		/// </summary>
		/// <returns>True when each one was copied whole.</returns>
		public bool CopyTo(DbFiles destination)
		{
			List<string> sources = FilePaths;
			List<string> targets = destination.FilePaths;
			try
			{
				for (int i = 0; i < sources.Count; i++)
				{
					if (Directory.Exists(sources[i]))
						CopyFolder(sources[i], targets[i]);
					else
						File.Copy(sources[i], targets[i], true);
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
		/// Deletes every file and folder of the company that exists.
		/// </summary>
		public bool Delete()
		{
			try
			{
				foreach (string path in FilePaths)
				{
					if (Directory.Exists(path))
						Directory.Delete(path, true);
					else if (File.Exists(path))
						File.Delete(path);
				}
			}
			catch (Exception e)
			{
				LogManager.Instance.LogEngine.WriteException(e);
				return false;
			}
			return true;
		}

		private static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
			{
				string copy = Path.Combine(target, Path.GetFileName(file));
				File.Copy(file, copy, true);
				if (new FileInfo(copy).Length != new FileInfo(file).Length)
					throw new IOException(String.Format("{0} was not copied whole.", file));
			}
			foreach (string folder in Directory.GetDirectories(source))
				CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
		}

		#endregion
	}
}
