using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using MySql.Data.MySqlClient;
using Simply.Conversion.Verification;

namespace DbVerifier.Tests
{
	/// <summary>
	/// A company made by stubs/new-company in a folder of its own, removed with its servers
	/// when disposed.
	/// </summary>
	sealed class TestCompany : IDisposable
	{
		public readonly string Folder;
		public readonly string Path;

		public TestCompany(string name = "Test")
		{
			Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dbverifier-" + Guid.NewGuid().ToString("N"));
			Path = System.IO.Path.Combine(Folder, name + ".SAI");
			Run(System.IO.Path.Combine(RepoFolder, "stubs", "new-company"), String.Format("\"{0}\" {1}", Folder, name));
		}

		public static string RepoFolder
		{
			get
			{
				string folder = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(System.IO.Path.Combine(folder, "stubs", "new-company")))
					folder = System.IO.Path.GetDirectoryName(folder.TrimEnd('/'));
				return folder;
			}
		}

		/// <summary>
		/// Runs SQL on the company, in another process's view: the connection is made and
		/// dropped here, and the server is stopped again.
		/// </summary>
		public DataTable Query(string sql, string path = null)
		{
			DbEngine engine = DbManager.Instance.GetDbEngine(path ?? Path, false);
			try
			{
				Assert(engine.OpenConnection(), "the company opens");
				DataTable table = new DataTable();
				new MySqlDataAdapter(sql, (MySqlConnection)engine.Connection).Fill(table);
				return table;
			}
			finally
			{
				engine.CloseConnection();
				engine.ClearConnection();
			}
		}

		public object Scalar(string sql, string path = null)
		{
			DataTable table = Query(sql, path);
			return table.Rows.Count == 0 ? null : table.Rows[0][0];
		}

		/// <summary>
		/// Runs the program as its users do, and answers its exit code.
		/// </summary>
		public int RunProgram(params string[] args)
		{
			string exe = System.IO.Path.Combine(RepoFolder, "src", "bin", "Debug", "net48", "DbVerifier.exe");
			return Run("mono", String.Format("\"{0}\" {1}", exe, String.Join(" ", args)));
		}

		private static int Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0 && program != "mono")
					throw new Exception(program + " failed: " + output);
				return process.ExitCode;
			}
		}

		private static void Assert(bool condition, string what)
		{
			if (!condition)
				throw new Exception(what + " failed");
		}

		public void Dispose()
		{
			foreach (string sai in Directory.GetFiles(Folder, "*.SAI"))
				DbManager.Instance.GetDbEngine(sai, false).ClearConnection();
			Directory.Delete(Folder, true);
		}
	}
}
