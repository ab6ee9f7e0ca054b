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

		public static string ProgramFolder
		{
			get { return System.IO.Path.Combine(RepoFolder, "src", "bin", "Debug", "net48"); }
		}

		/// <summary>
		/// Runs a query on a company as another user of it would: the server is stopped again
		/// afterwards.
		/// </summary>
		public static DataTable Query(string path, string sql)
		{
			DbEngine engine = DbManager.Instance.GetDbEngine(path, false);
			try
			{
				Assert(engine.OpenConnection(), "opening " + path);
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

		public object Scalar(string sql)
		{
			DataTable table = Query(Path, sql);
			return table.Rows.Count == 0 ? null : table.Rows[0][0];
		}

		public void Execute(string sql)
		{
			DbEngine engine = DbManager.Instance.GetDbEngine(Path, false);
			Assert(engine.OpenConnection() && engine.ExecuteCommand(sql), "running " + sql);
			engine.CloseConnection();
			engine.ClearConnection();
		}

		/// <summary>
		/// Runs the program as its users do, and answers its exit code. Each window the program
		/// shows (each control is a window too) is answered with the xdotool command that answer
		/// gives for its title, {0} standing for the window (none: left alone), and its title is
		/// added to Answered; a window is not answered twice in a row.
		/// </summary>
		public int RunProgram(Func<string, string> answer, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", String.Format("\"{0}\" {1}",
				System.IO.Path.Combine(ProgramFolder, "DbVerifier.exe"), String.Join(" ", args)));
			info.UseShellExecute = false;
			string lastAnswered = null;
			string seen = "";
			Stopwatch watch = Stopwatch.StartNew();
			using (Process process = Process.Start(info))
			{
				while (!process.WaitForExit(1000))
				{
					if (watch.Elapsed > TimeSpan.FromMinutes(3))
					{
						process.Kill();
						throw new TimeoutException("The program still runs; answered: " + String.Join(", ", Answered));
					}
					// A window is answered once it has stood for a second, so that it is ready.
					string windows = Run("xdotool", "search --onlyvisible --name .");
					foreach (string window in windows.Split('\n'))
					{
						if (window.Length == 0 || window == lastAnswered || !seen.Contains(window + "\n"))
							continue;
						string title = Run("xdotool", "getwindowname " + window).Trim();
						string key = answer(title);
						if (key != null)
						{
							lastAnswered = window;
							Answered.Add(title);
							Run("xdotool", String.Format(key, window));
							break;
						}
					}
					seen = windows;
				}
				return process.ExitCode;
			}
		}

		public const string PRESS_RETURN = "windowfocus --sync {0} key Return";
		public const string PRESS_ESCAPE = "windowfocus --sync {0} key Escape";
		public const string CLICK = "mousemove --sync --window {0} 5 5 click 1";

		public readonly System.Collections.Generic.List<string> Answered = new System.Collections.Generic.List<string>();

		public int RunProgram(params string[] args)
		{
			return RunProgram(title => null, args);
		}

		private static string Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0 && program != "xdotool")
					throw new Exception(program + " failed: " + output);
				return output;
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
