// Stand-in for Microsoft's JRO COM library (Jet Replication Objects), whose JetEngine
// compacts and repairs a Jet database; it is not on these machines. Only the member the
// program calls. No Jet provider is here, so compacting fails as the library does on a
// machine without one.

using System;
using System.Runtime.InteropServices;

namespace JRO
{
    /// <summary>
    /// Compacts Jet databases.
    /// </summary>
    public class JetEngine
    {
        /// <summary>
        /// Compacts the database of one connection string into a new file named by the other.
        /// </summary>
        public void CompactDatabase(string sourceConnection, string destConnection)
        {
            throw new COMException("Provider cannot be found. It may not be properly installed.");
        }
    }
}
