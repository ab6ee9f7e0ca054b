// Stand-in for Microsoft's ADOX COM library (ActiveX Data Objects Extensions for Jet
// security), which is not on these machines. Only the parts the program uses: the
// RightsEnum permission flags, with the library's values, and the Catalog of a database's
// groups and users. No Jet provider is here, so a Catalog answers as the library does on a
// machine without one: connecting to a database fails.

using System;

namespace ADOX
{
    /// <summary>
    /// Permissions a user or group can hold on an object.
    /// </summary>
    [Flags]
    public enum RightsEnum
    {
        adRightNone = 0,
        adRightDrop = 256,
        adRightExclusive = 512,
        adRightReadDesign = 1024,
        adRightWriteDesign = 2048,
        adRightWithGrant = 4096,
        adRightReference = 8192,
        adRightCreate = 16384,
        adRightInsert = 32768,
        adRightDelete = 65536,
        adRightReadPermissions = 131072,
        adRightWritePermissions = 262144,
        adRightWriteOwner = 524288,
        adRightMaximumAllowed = 33554432,
        adRightFull = 268435456,
        adRightExecute = 536870912,
        adRightUpdate = 1073741824,
        adRightRead = unchecked((int)0x80000000)
    }

    public enum ObjectTypeEnum
    {
        adPermObjTable = 1
    }

    public enum ActionEnum
    {
        adAccessSet = 3
    }

    public enum InheritTypeEnum
    {
        adInheritNone = 0
    }

    /// <summary>
    /// A group or a user of a database, with its permissions on the database's objects.
    /// </summary>
    public class Principal
    {
        public string Name { get; set; }

        public RightsEnum GetPermissions(object name, ObjectTypeEnum objectType)
        {
            throw Catalog.NoProvider();
        }

        public void SetPermissions(object name, ObjectTypeEnum objectType, ActionEnum action, RightsEnum rights,
            InheritTypeEnum inherit)
        {
            throw Catalog.NoProvider();
        }
    }

    /// <summary>
    /// The groups and users of the database the catalog is connected to.
    /// </summary>
    public class Catalog
    {
        private object m_activeConnection;

        /// <summary>
        /// The connection string of the database; setting it connects, which needs the Jet
        /// provider.
        /// </summary>
        public object ActiveConnection
        {
            get { return m_activeConnection; }
            set { throw NoProvider(); }
        }

        public System.Collections.Generic.List<Principal> Groups
        {
            get { throw NoProvider(); }
        }

        public System.Collections.Generic.List<Principal> Users
        {
            get { throw NoProvider(); }
        }

        internal static Exception NoProvider()
        {
            return new System.Runtime.InteropServices.COMException("Provider cannot be found. It may not be properly installed.");
        }
    }
}
