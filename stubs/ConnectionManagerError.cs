// Stand-in for the accounting program's Connection Manager service: the result codes its
// client returns. Only the values the stand-in client (ConnectionManagerServiceClient)
// answers with, which are all MySqlDbEngine compares against.

namespace Simply.ConnectionManagerService
{
    /// <summary>
    /// Result of a call to the connection manager.
    /// </summary>
    public enum ConnectionManagerError
    {
        /// <summary>The call did what was asked.</summary>
        Success = 0,

        /// <summary>The path does not name an existing company data folder.</summary>
        InvalidPath,

        /// <summary>The database server for the folder could not be started.</summary>
        ServerStartFailed,

        /// <summary>The database server for the folder could not be stopped.</summary>
        ServerStopFailed,

        /// <summary>No database server runs for the folder.</summary>
        NotRunning
    }
}
