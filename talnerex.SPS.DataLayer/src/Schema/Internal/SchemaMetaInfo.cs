/*
 * Holds a named meta value attached to another schema object. Alongside the original value it
 * keeps a separate custom value and a deleted flag, which apply when the data engine is protected.
 * Value decides which of these to read or write from the engine's protection state and from
 * whether the owning object is a custom item. SaveSelf stores both layers plus a foreign key to
 * the owner. It takes the key column from a matching related attribute or, failing that, from the
 * owner's class name.
 */
using System;
using System.Diagnostics;

using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Meta info is a class that is used to reference the datasources where the schema framework is supplying its data.
    /// </summary>
    [DebuggerDisplay("Name={Name}, Value={Value}")]
    public class SchemaMetaInfo : BasicSchemaClass, IMetaInfo
    {
        public bool IsNull
        {
            // Example: OriginalValue "a" with IsDeleted true makes Value null under protection,
            // yet IsNull stays false because OriginalValue is not empty.
            get { return string.IsNullOrEmpty(OriginalValue) && string.IsNullOrEmpty(Value); }
        }

        public string Value
        {
            // Without protection only OriginalValue is used. With protection, a deleted entry
            // reads as null and an empty custom value falls back to the original.
            get
            {
                if (!SPSDataEngine.Instance().IsProtected)
                    return OriginalValue;
                if (IsDeleted)
                    return null;
                return string.IsNullOrEmpty(CustomValue) ? OriginalValue : CustomValue;
            }
            // Example: under protection with a non-custom owner, setting "" while OriginalValue is
            // "x" marks the entry deleted and clears CustomValue, leaving OriginalValue untouched.
            // Setting "" while OriginalValue is empty stores an empty custom value and leaves
            // IsDeleted false.
            set
            {
                if (!SPSDataEngine.Instance().IsProtected)
                {
                    OriginalValue = value;
                    return;
                }
                // Custom items write both layers, so the original and custom values stay equal.
                if (ProtectionManager.IsCustomItem(UsedInSchemaClass))
                {
                    OriginalValue = value;
                    CustomValue = value;
                    return;
                }
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(OriginalValue))
                {
                    IsDeleted = true;
                    CustomValue = null;
                }
                else
                {
                    IsDeleted = false;
                    CustomValue = value;
                }
            }
        }

        internal string CustomValue { get; set; }
        internal string OriginalValue { get; set; }
        public bool IsDeleted { get; set; }

        public override string InstanceClassName
        {
            get { return ClassName; }
        }

        internal Guid BelongsToId { get; set; }
        internal BelongsTo BelongsToItem { get; set; }
        internal bool IsPersistedToDb { get; set; }

        public BasicSchemaPublicClass UsedInSchemaClass { get; internal set; }

        internal const string ClassName = "Schema-MetaInfo";
        internal static Guid CustomValueColumnId = new Guid("{45B5B888-3065-44B5-9242-B58542CD7F02}");
        internal static Guid DeletedColumnId = new Guid("{2733E52A-4EFD-4B69-BE6E-577A86541233}");

        internal static Guid SchemaID = new Guid("{4B43F2FA-9926-408C-97C3-C9A21785495D}");
        internal static int MaxValueSize = 2024;

        internal enum BelongsTo
        {
            Type,
            Class,
            Relation,
            Attribute,
            Group
        }

        internal SchemaMetaInfo(BasicSchemaPublicClass usedInSchemaClass, SchemaManager schemaManager)
            : base(schemaManager)
        {
            UsedInSchemaClass = usedInSchemaClass;
        }

        internal SchemaMetaInfo(Guid id, string name, BasicSchemaPublicClass usedInSchemaClass, SchemaManager schemaManager)
            : base(id, name, schemaManager)
        {
            // With an empty original and no custom value, IsNull is true until a value is set.
            OriginalValue = "";
            UsedInSchemaClass = usedInSchemaClass;
        }

        /// <summary>
        /// Empty strings are stored as null. Optional columns are written only when the writer has
        /// them, with Description always blanked and Deleted stored as 1 or 0.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            writer.Write("Value", string.IsNullOrEmpty(OriginalValue) ? null : OriginalValue);
            if (writer.HasColumn("Description"))
            {
                writer.Write("Description", "");
            }
            if (writer.HasColumn("Deleted"))
            {
                writer.Write("Deleted", IsDeleted ? 1 : 0);
            }
            if (writer.HasColumn("CustomValue"))
            {
                writer.Write("CustomValue", string.IsNullOrEmpty(CustomValue) ? null : CustomValue);
            }

            // The relation-derived column wins, and the class-name mapping is used only when no
            // related attribute matches. If neither yields a column, no foreign key is written.
            var fkColumn = AttributeToUsedIn ?? GetFkColumnForMinimalMode();
            if (fkColumn != null)
                writer.Write(fkColumn, UsedInSchemaClass.ID);
        }

        /// <summary>
        /// Example: an owner whose InstanceClassName is "BasicSchemaObjectType" gives
        /// "BelongsToType", while a null owner or an unlisted class gives null.
        /// </summary>
        private string GetFkColumnForMinimalMode()
        {
            return UsedInSchemaClass?.InstanceClassName switch
            {
                "BasicSchemaObjectClass" => "BelongsToClass",
                "BasicSchemaAttributeClass" => "BelongsToAttribute",
                "BasicSchemaObjectRelation" => "BelongsToRelation",
                "BasicSchemaObjectType" => "BelongsToType",
                "SchemaObjectGroup" => "BelongsToGroup",
                _ => null
            };
        }

        internal override object[] NameSelectCondition
        {
            get
            {
                if (UsedInSchemaClass == null)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaMetaInfo), "UsedInNoValue");
                }
                // Apostrophes in Name are doubled, so it's becomes it''s.
                return new object[]
                {
                    UsedInSchemaClass.ID,
                    Name.Replace("'", "''")
                };
            }
        }

        /// <summary>
        /// When AttributeToUsedIn is null the concatenation yields ",Name".
        /// </summary>
        internal override string NameSortCondition => AttributeToUsedIn + ",Name";
        private string AttributeToUsedIn
        {
            get
            {
                // Returns the other-side attribute name of the first related attribute whose
                // owning class name equals the owner's InstanceClassName, or null when none
                // matches.
                var currentClass = SchemaManager.GetClass(InstanceClassName);
                string attributeToUsedIn = null;
                foreach (var thisAttribute in currentClass.RelatedAttributesTable)
                {
                    if (thisAttribute.BelongsToSchemaObjectClass.Name == UsedInSchemaClass.InstanceClassName)
                    {
                        attributeToUsedIn = thisAttribute.RelationAttributeOtherSide.Name;
                        break;
                    }
                }
                return attributeToUsedIn;
            }
        }
    }
}
