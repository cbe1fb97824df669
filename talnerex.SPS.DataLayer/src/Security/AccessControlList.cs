/*
 * Holds the table names for access control lists and their types, plus static Guid identifiers for
 * the type table, the class, one attribute and four relations; nothing here has instance state.
 */
using System;

namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// Informal schema class
    /// </summary>
    class AccessControlList
    {
        public const string TableName = "SchemaSecurityACL";

        /// <summary>
        /// Second table name, kept apart from TableName so the list table and the list type table
        /// can each be addressed by their own constant.
        /// </summary>
        public const string TypeTableName = "SchemaSecurityACLType";

        /// <summary>
        /// Guid of AccessControlListTypeTable
        /// </summary>
        public static Guid ACLTypeGuid = new Guid("{817c13e8-0239-4b2a-840d-f2cf7e30e797}");

        /// <summary>
        /// Guid of AccessControlListClass
        /// </summary>
        public static Guid ACLClassGuid = new Guid("{ebf86c49-288e-4442-ae7a-e0d8d78f3abe}");

        /// <summary>
        /// Guid of AccessControlListAttribute_ForGroup
        /// </summary>
        public static Guid ForGroupAttributeGuid = new Guid("{bfcf2533-5000-448c-bcdc-cb1d35e32672}");

        public static Guid ACLObjectClassRelationGuid = new Guid("{efa7d571-c38c-41ec-9163-d7c4c945df3c}");
        public static Guid ACLObjectAttributeRelationGuid = new Guid("{5b50ec54-3f3d-4841-af1f-ef9d81a97783}");
        public static Guid ACLActionClassRelationGuid = new Guid("{92bb28da-e472-4768-ab98-e95276f1a02f}");
        public static Guid ACLChildAclRelationGuid = new Guid("{ae6dd591-6480-4983-a30d-4e5c61008e89}");
    }
}
