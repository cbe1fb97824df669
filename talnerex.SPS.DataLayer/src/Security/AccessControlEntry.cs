/*
 * Gives the table name for access control entries and fixed Guid identifiers for their class,
 * attributes and one relation as static members, with no instance state or behaviour.
 */
using System;

namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// Informal schema class
    /// </summary>
    class AccessControlEntry
    {
        public const string TableName = "SchemaSecurityACE";

        /// <summary>
        /// Guid of ACEClass
        /// </summary>
        public static Guid ACEClassGuid = new Guid("{9364973d-5aeb-4e83-a18b-02d8bf2d7f05}");

        /// <summary>
        /// Guid of ACEAttribute_QueryString
        /// </summary>
        public static Guid QueryStringAttributeGuid = new Guid("{81691ba1-a030-4bf3-a658-5620d7556322}");


        public static Guid AccessTypeAttributeGuid = new Guid("{7ceff948-1619-4f0b-9d42-675e9a4aa873}");
        public static Guid ClassAccessTypeAttributeGuid = new Guid("{7F3D4BC2-6869-4072-8FEE-9433B4542383}");
        /// <summary>
        /// Written without braces; the Guid string constructor parses this form to the same value
        /// as the braced one, and upper or lower case letters, as in the line above, give the same
        /// value too.
        /// </summary>
        public static Guid NotInheritGuid = new Guid("7ae301cf-fb2e-4e3c-90a9-46b296a369b2");
        public static Guid ExecuteTypeAttributeGuid = new Guid("{60b6e202-684d-437d-810b-0087fab3560a}");
        public static Guid IgnoreRelationOtherSideGuid = new Guid("{781dda11-881d-4cda-9e45-5b61adc3f29d}");
        public static Guid ACLACERelationGuid = new Guid("{1344250f-862a-4a82-b189-445ddebf5abc}");
    }
}
