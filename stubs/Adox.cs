// Stand-in for Microsoft's ADOX COM library (ActiveX Data Objects Extensions for Jet
// security), which is not on these machines. Only the parts the program uses: for now the
// RightsEnum permission flags, with the library's values.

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
}
