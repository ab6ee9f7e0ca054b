// Stand-in for the accounting program's Connection Manager service client. The real service
// is a Windows service that runs one MySQL server per company data folder; this stand-in
// does that work itself with MariaDB: it starts mariadbd on the folder, bound to a free port,
// records pid and port in a state folder where other processes find them, answers with host
// and port, and stops the server on request. Each process that asks for a server is recorded
// as its client; like the service's client keep-alive, a server counts as running only while
// a client process lives. It serves only the members MySqlDbEngine calls.

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Simply.ConnectionManagerService;

namespace Simply.ConnectionManagerServiceClient
{
    /// <summary>
    /// Starts, finds and stops the MariaDB server of a company data folder.
    /// Settings: environment variable CONNECTION_MANAGER_HOST (default 127.0.0.1) and
    /// CONNECTION_MANAGER_SERVER (the server program, default mariadbd).
    /// </summary>
    public class ConnectionManagerServiceClient
    {
        #region Fields
        /// <summary>How long to wait for a server to start or to stop.</summary>
        private static readonly TimeSpan s_waitTime = TimeSpan.FromSeconds(60);

        /// <summary>Keeps threads of one process from starting or stopping servers at once.</summary>
        private static readonly object s_lock = new object();
        #endregion

        #region Properties
        /// <summary>The host the servers listen on and the callers connect to.</summary>
        private static string Host
        {
            get { return Setting("CONNECTION_MANAGER_HOST", "127.0.0.1"); }
        }

        /// <summary>The database server program.</summary>
        private static string ServerProgram
        {
            get { return Setting("CONNECTION_MANAGER_SERVER", "mariadbd"); }
        }

        /// <summary>The folder that holds pid, socket, log and record files, created on demand.</summary>
        private static string StateDir
        {
            get
            {
                string dir = Path.Combine(Path.GetTempPath(), "ConnectionManager");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        #endregion

        #region Client commands
        /// <summary>Nothing to do: the stand-in talks to no service.</summary>
        public void RegisterChannels() { }

        /// <summary>Nothing to do: the stand-in talks to no service.</summary>
        public void UnregisterChannels() { }

        /// <summary>
        /// Succeeds when dbPath is an existing folder; connectionString is left as it is.
        /// </summary>
        public ConnectionManagerError StartClient(string dbPath, ref string connectionString)
        {
            return Directory.Exists(NormalizePath(dbPath)) ? ConnectionManagerError.Success : ConnectionManagerError.InvalidPath;
        }

        /// <summary>The stand-in is always available.</summary>
        public ConnectionManagerError Ping()
        {
            return ConnectionManagerError.Success;
        }

        /// <summary>
        /// Answers host and port of the server of dbPath, starting one when none is alive.
        /// </summary>
        public ConnectionManagerError GetConnectionInfo(string dbPath, ref string hostName, ref string port)
        {
            string folder = NormalizePath(dbPath);
            if (!Directory.Exists(folder))
                return ConnectionManagerError.InvalidPath;

            string key = Key(folder);
            lock (s_lock)
            {
                int pid, serverPort;
                if (!(ReadRecord(key, out pid, out serverPort) && IsLive(key, pid)))
                {
                    ConnectionManagerError result = StartServer(folder, key, out serverPort);
                    if (result != ConnectionManagerError.Success)
                        return result;
                }
                AddClient(key, Process.GetCurrentProcess().Id);
                hostName = Host;
                port = serverPort.ToString();
            }
            return ConnectionManagerError.Success;
        }

        /// <summary>
        /// Sets isServerRunning to whether a recorded server of dbPath is alive and a process
        /// that asked for it still lives.
        /// </summary>
        public ConnectionManagerError IsServerRunning(string dbPath, ref bool isServerRunning)
        {
            string key = Key(NormalizePath(dbPath));
            int pid, port;
            isServerRunning = ReadRecord(key, out pid, out port) && IsLive(key, pid) &&
                Array.Exists(File.ReadAllLines(StatePath(key, ".info")),
                    line => line.StartsWith("client=") && IsAlive(int.Parse(line.Substring(7))));
            return ConnectionManagerError.Success;
        }

        /// <summary>
        /// Stops the server of dbPath and waits until it has exited, so its files can be
        /// copied. Succeeds also when none was running. force is accepted and not needed:
        /// the server always stops, connected clients or not.
        /// </summary>
        public ConnectionManagerError CloseDbServerByPath(string dbPath, bool force)
        {
            string key = Key(NormalizePath(dbPath));
            lock (s_lock)
            {
                int pid, port;
                if (!ReadRecord(key, out pid, out port))
                    return ConnectionManagerError.Success;

                string pidFile = StatePath(key, ".pid");
                if (IsAlive(pid))
                {
                    RunShell("kill -TERM " + pid);
                    // A clean shutdown deletes the pid file before the process ends.
                    if (!WaitFor(() => !IsAlive(pid) && !File.Exists(pidFile), s_waitTime))
                    {
                        RunShell("kill -KILL " + pid);
                        if (!WaitFor(() => !IsAlive(pid), TimeSpan.FromSeconds(10)))
                            return ConnectionManagerError.ServerStopFailed;
                    }
                }
                File.Delete(pidFile);
                File.Delete(StatePath(key, ".info"));
            }
            return ConnectionManagerError.Success;
        }
        #endregion

        #region Server
        /// <summary>
        /// Starts the server program on folder, waits until its port accepts connections
        /// and records pid and port.
        /// </summary>
        private static ConnectionManagerError StartServer(string folder, string key, out int port)
        {
            port = FreePort();
            File.Delete(StatePath(key, ".info"));

            // The arguments travel in the environment so that no path needs quoting; the shell
            // replaces itself with the server, so the started pid is the server's, and the
            // redirections keep the caller's output streams free.
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh",
                "-c \"exec \\\"$CM_SERVER\\\" --no-defaults \\\"--datadir=$CM_DATADIR\\\" --port=$CM_PORT" +
                " \\\"--bind-address=$CM_HOST\\\" \\\"--socket=$CM_STATE.sock\\\" \\\"--pid-file=$CM_STATE.pid\\\"" +
                " \\\"--log-error=$CM_STATE.err\\\" --lower-case-table-names=1 --skip-name-resolve" +
                " --innodb-buffer-pool-size=16M $CM_USER </dev/null >/dev/null 2>&1\"");
            info.UseShellExecute = false;
            // mariadbd lives in /usr/sbin, which a user's PATH may lack.
            info.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable("PATH") + ":/usr/sbin:/sbin";
            info.EnvironmentVariables["CM_SERVER"] = ServerProgram;
            info.EnvironmentVariables["CM_DATADIR"] = folder;
            info.EnvironmentVariables["CM_PORT"] = port.ToString();
            info.EnvironmentVariables["CM_HOST"] = Host;
            info.EnvironmentVariables["CM_STATE"] = StatePath(key, "");
            info.EnvironmentVariables["CM_USER"] = Environment.UserName == "root" ? "--user=root" : "";

            Process process;
            try
            {
                process = Process.Start(info);
            }
            catch (Exception)
            {
                return ConnectionManagerError.ServerStartFailed;
            }

            int serverPort = port;
            bool exited = false;
            bool ready = WaitFor(() => (exited = process.HasExited) || AcceptsConnection(serverPort), s_waitTime);
            if (!ready || exited)
            {
                if (!exited)
                    RunShell("kill -KILL " + process.Id);
                return ConnectionManagerError.ServerStartFailed;
            }

            File.WriteAllText(StatePath(key, ".info"), string.Format("pid={0}\nport={1}\n", process.Id, port));
            return ConnectionManagerError.Success;
        }

        /// <summary>Whether the recorded server is alive: its process lives and its pid file exists.</summary>
        private static bool IsLive(string key, int pid)
        {
            return IsAlive(pid) && File.Exists(StatePath(key, ".pid"));
        }

        /// <summary>Whether pid is a running process (not a zombie).</summary>
        private static bool IsAlive(int pid)
        {
            try
            {
                string stat = File.ReadAllText("/proc/" + pid + "/stat");
                // The state follows the parenthesised program name.
                string rest = stat.Substring(stat.LastIndexOf(')') + 1).Trim();
                return rest.Length > 0 && rest[0] != 'Z' && rest[0] != 'X';
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Whether a TCP connection to the host on port succeeds.</summary>
        private static bool AcceptsConnection(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(Host, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>A loopback port that is free now.</summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
        #endregion

        #region Helpers
        /// <summary>An environment setting, or fallback when it is unset or empty.</summary>
        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>The full path of a folder with no trailing separator; backslashes become separators.</summary>
        private static string NormalizePath(string dbPath)
        {
            string path = dbPath ?? "";
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            if (path.Length == 0)
                return path;
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Length == 0 ? Path.DirectorySeparatorChar.ToString() : full;
        }

        /// <summary>The key of a folder: the hex MD5 of its full path.</summary>
        private static string Key(string folder)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder key = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(folder)))
                    key.Append(b.ToString("x2"));
                return key.ToString();
            }
        }

        /// <summary>The path of a state file of a folder key, e.g. key.pid.</summary>
        private static string StatePath(string key, string extension)
        {
            return Path.Combine(StateDir, key + extension);
        }

        /// <summary>Reads pid and port from the record of a folder key.</summary>
        private static bool ReadRecord(string key, out int pid, out int port)
        {
            pid = 0;
            port = 0;
            string file = StatePath(key, ".info");
            if (!File.Exists(file))
                return false;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.StartsWith("pid="))
                    int.TryParse(line.Substring(4), out pid);
                else if (line.StartsWith("port="))
                    int.TryParse(line.Substring(5), out port);
            }
            return pid > 0 && port > 0;
        }

        /// <summary>Records a client process of the server of a folder key, once.</summary>
        private static void AddClient(string key, int clientPid)
        {
            string file = StatePath(key, ".info");
            string line = "client=" + clientPid;
            if (Array.IndexOf(File.ReadAllLines(file), line) < 0)
                File.AppendAllText(file, line + "\n");
        }

        /// <summary>Runs a shell command and waits for it.</summary>
        private static void RunShell(string command)
        {
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"");
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
                process.WaitForExit();
        }

        /// <summary>Polls condition until it holds or time runs out; answers whether it held.</summary>
        private static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }
        #endregion
    }
}
