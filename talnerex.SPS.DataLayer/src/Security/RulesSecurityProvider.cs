using System;

namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// IsSecured Attribut Values
    /// </summary>
    public enum IsSecured
    {
        /// <summary>
        /// Value for not Secured
        /// </summary>
        Unsecured,

        /// <summary>
        /// Value for Secured
        /// </summary>
        Secured,

        /// <summary>
        /// Value determines that Attribute with given TypeId is sufficient secured
        /// </summary>
        OnlyAttribute,
    }

    /// <summary>
    /// AccessRights denies or grants Access
    /// </summary>
    [Flags]
    public enum AccessRights
    {
        /// <summary>
        /// No access bit (what the dialogs test the bits against)
        /// </summary>
        None = 0,

        /// <summary>
        /// Grants Read Access for an Existing Right
        /// </summary>
        Read = 1,

        /// <summary>
        /// Grants Write Access for an Existing Right (Read-Write Implicity implemented)
        /// </summary>
        Write = Read | CanWrite,

        /// <summary>
        /// Denies any Access for an Existing Right
        /// </summary>
        NoAccess = 4,

        /// <summary>
        /// Undefined Access Right
        /// </summary>
        Undefined = 8,

        /// <summary>
        /// The write bit of Write
        /// </summary>
        CanWrite = 2
    }

    /// <summary>
    /// Value Set of Access Types
    /// </summary>
    [Flags]
    public enum AccessType
    {
        /// <summary>
        /// Read and Write are bits 1 and 2 and the deny flags are bits 4 and 8; FullAccess is 3 and
        /// DenyAll is 12, so a value like 13 holds read and both denies at once.
        /// </summary>
        Undefined = 0,                      //Undefined
        DenyWrite = 8,                      //DenyWrite
        DenyRead = 4,
        Read = 1,                           //Read Only
        Write = 2,                          //Read/Write
        /// <summary>
        /// Test for FullAccess with (value &amp; FullAccess) == FullAccess, since Read alone also
        /// shares a bit with it.
        /// </summary>
        FullAccess = AccessType.Read | AccessType.Write, //Read + Write
        DenyAll = DenyRead | DenyWrite      //Deny MarkedChange
    }
}
