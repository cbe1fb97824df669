/*
 * Holds fixed Guid identifiers for the history model: the type, the base and attribute classes,
 * each attribute of those classes, and a parallel set for the schema history class and its
 * attributes. All are static readonly fields, parsed from braced string literals once by the type
 * initializer. The class has no instance members and no logic.
 */
using System;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.History
{
    /// <summary>
    /// Class that statically stores the guids for the history classes.
    /// </summary>
    internal class HistoryBase
    {
        /// <summary>
        /// Type GUID.
        /// </summary>
        public static readonly Guid TypeGuid = new Guid("{A2381536-1EFE-4a13-A93A-E64B6E546EB5}");

        /// <summary>
        /// Base Class GUID.
        /// </summary>
        public static readonly Guid BaseClassGuid = new Guid("{CC41BBEE-13B2-4014-9047-BF11E0DE33BD}");

        /// <summary>
        /// Attribute Class GUID.
        /// </summary>
        public static readonly Guid AttributeClassGuid = new Guid("{7A80348D-9EF0-4a78-B989-69565B1D17A1}");

        // Guids for the Base Class attributes:
        public static readonly Guid BaseClassAttributeClassID = new Guid("{DF23A718-16E2-4411-ABDB-2C6CC5E7DCE3}");
        /// <summary>
        /// Each literal must be a valid braced Guid; a malformed one would make the type
        /// initializer throw on first access to any field.
        /// </summary>
        public static readonly Guid BaseClassAttributeClassName = new Guid("{CAD2A4E3-938B-448d-9BD5-6F04D684FD46}");
        /// <summary>
        /// The mixed hex digit case in this literal parses normally, because Guid parsing ignores
        /// case.
        /// </summary>
        public static readonly Guid BaseClassAttributeTypeID = new Guid("{9235bC6B-5DFB-4ef6-AF89-775FBA882019}");
        public static readonly Guid BaseClassAttributeFragmentID = new Guid("{A70D5A0B-304F-4c6f-8F2B-EE9D656E75B8}");
        public static readonly Guid BaseClassAttributeChangeType = new Guid("{A9BE0236-37C6-47f2-8EB3-67B88ADB4C9C}");
        /// <summary>
        /// TypeDescription and FragmentDescription have no counterpart in the SchemaHistory Class
        /// group below.
        /// </summary>
        public static readonly Guid BaseClassAttributeTypeDescription = new Guid("{66a6bff0-b5d7-4b6b-8c5b-6423674edc4e}");
        public static readonly Guid BaseClassAttributeFragmentDescription = new Guid("{26531145-5B9B-4b7e-A605-B915CEC0FF23}");
        public static readonly Guid BaseClassAttributeUserID = new Guid("{52e5ba4b-4fbc-4ffc-b197-da5961bc122f}");
        public static readonly Guid BaseClassAttributeUserName = new Guid("{2FAA174C-F48D-4af4-8D72-4CFD948F3B27}");
        public static readonly Guid BaseClassAttributeTransactionID = new Guid("{C74EBD88-25E5-4160-BBCC-C61975989852}");
        /// <summary>
        /// ChangeDate completes the eleven Base Class attribute identifiers.
        /// </summary>
        public static readonly Guid BaseClassAttributeChangeDate = new Guid("{7a69c2c6-5250-47e2-8c62-abec074cc00d}");

        // Guids for the Attribute Class attributes:
        public static readonly Guid AttributeClassAttributeAttributeID = new Guid("{2e602cad-455d-4861-bb83-6c4c420054a5}");
        /// <summary>
        /// The Attribute Class group has four attributes (AttributeID, AttributeName, OldValue,
        /// NewValue), mirrored by the SchemaHistory Attribute Class group with different values.
        /// </summary>
        public static readonly Guid AttributeClassAttributeAttributeName = new Guid("{4B77644D-EF0B-4b0b-9D61-4CE1E0F1710E}");
        public static readonly Guid AttributeClassAttributeOldValue = new Guid("{afb88d43-9185-4ae3-a066-300925aeb3c9}");
        public static readonly Guid AttributeClassAttributeNewValue = new Guid("{8A8BB6CA-4AC4-4f8a-93B7-C70C3A580CF6}");

        // Guids for the SchemaHistory class:
        public static readonly Guid SchemaHistoryClassID = new Guid("{7674402a-81b8-4606-980f-295062dcc014}");

        // Guids for the SchemaHistory attribute:
        public static readonly Guid SchemaHistoryAttributeID = new Guid("{981AB7D7-9BCD-42e0-89FA-9BBB1AA82B94}");

        // Guids for the SchemaHistory Class attributes:
        public static readonly Guid SchemaHistoryClassAttributeClassID = new Guid("{18525a83-4ad9-44d0-9022-b8b7f6c91544}");
        /// <summary>
        /// SchemaHistory Class attributes repeat the Base Class set without the two description
        /// attributes, and each has its own Guid.
        /// </summary>
        public static readonly Guid SchemaHistoryClassAttributeClassName = new Guid("{3BDE1903-7750-4d04-8C11-BBE0AB112008}");
        public static readonly Guid SchemaHistoryClassAttributeTypeID = new Guid("{6966DD17-F52F-45a8-9831-2FFB59785820}");
        public static readonly Guid SchemaHistoryClassAttributeFragmentID = new Guid("{5af61ab2-715c-43d3-b473-9225dccb5e96}");
        /// <summary>
        /// A lowercase first group followed by uppercase groups parses the same as any other case.
        /// </summary>
        public static readonly Guid SchemaHistoryClassAttributeChangeType = new Guid("{cfe18149-238D-49a9-8CBB-5586CE5D9EB6}");
        public static readonly Guid SchemaHistoryClassAttributeUserID = new Guid("{50B1BB35-9AA7-41cb-9EED-ED126A509120}");
        public static readonly Guid SchemaHistoryClassAttributeUserName = new Guid("{36908901-F702-48ae-B5A1-4C0A95B7DD65}");
        public static readonly Guid SchemaHistoryClassAttributeTransactionID = new Guid("{2AE3ACBA-679F-4f6b-AF38-2899E490F822}");
        /// <summary>
        /// ChangeDate completes the nine SchemaHistory Class attribute identifiers.
        /// </summary>
        public static readonly Guid SchemaHistoryClassAttributeChangeDate = new Guid("{223fe12a-9d36-4270-b391-9a5e74a39eb9}");

        // Guids for the SchemaHistory Attribute Class attributes:
        public static readonly Guid SchemaHistoryAttributeClassAttributeAttributeID = new Guid("{ad799771-07b7-4af7-8081-a4e741406ce9}");
        /// <summary>
        /// These four correspond to the Attribute Class attributes above, and each value differs
        /// from its counterpart there.
        /// </summary>
        public static readonly Guid SchemaHistoryAttributeClassAttributeAttributeName = new Guid("{12647745-0D61-46f0-84BA-4F60C5C4246B}");
        public static readonly Guid SchemaHistoryAttributeClassAttributeOldValue = new Guid("{6e4058b0-165d-46c3-854d-66c02886a7de}");
        public static readonly Guid SchemaHistoryAttributeClassAttributeNewValue = new Guid("{c47da421-6259-4204-94fb-d8be70205d3a}");
    }
}
