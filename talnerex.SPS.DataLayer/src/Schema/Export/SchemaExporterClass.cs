/*
 * Exports one data definition as a BasicSchemaObjectClass document. SaveClassSchemaToXml stores
 * the definition and the writer, then SaveCreationSchema runs WriteContent inside the NewDataSet
 * wrapper. WriteContent writes the shared basic elements, group membership, protection level,
 * class type and history flag. It then gives each attribute to ExportAttribute, which drops those
 * selected by IsIgnoredAttribute and writes the rest as nested BasicSchemaAttributeClass elements.
 * Pickup attributes also name the target class and the attribute on the far side of the relation.
 */
using System;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Export
{
    public class SchemaExporterClass : SchemaExporter
    {
        protected IDataDefinition ObjectClass;

        internal void SaveClassSchemaToXml(IDataDefinition objectClass, XmlWriter writer)
        {
            ObjectClass = objectClass;
            Writer = writer;

            SaveCreationSchema();
        }

        protected override string StartElement => "BasicSchemaObjectClass";

        protected override void WriteContent()
        {
            WriteBasicSchemaElements(ObjectClass);

            WriteGroupMembership(ObjectClass);

            Writer.WriteElementString("ProtectionLevel", ((int)ObjectClass.ProtectionLevel).ToString());
            Writer.WriteElementString("ClassType", ((int)ObjectClass.ClassType).ToString());

            WriteElementStringIfNotFalse("DisableHistory", ObjectClass.DisableHistory);

            // Every attribute in the table is passed on; the filtering happens inside
            // ExportAttribute.
            foreach (IAttribute attr in ObjectClass.AttributeTable)
            {
                ExportAttribute(attr);
            }
        }

        protected void ExportAttribute(IAttribute objectAttribute)
        {
            if (IsIgnoredAttribute(objectAttribute))
            {
                return;
            }

            Writer.WriteStartElement("BasicSchemaAttributeClass");
            WriteBasicSchemaElements(objectAttribute);

            WriteElementStringIfNotFalse("DisableHistory", objectAttribute.DisableHistory);
            Writer.WriteElementString("ProtectionLevel", ((int)objectAttribute.ProtectionLevel).ToString());

            Writer.WriteElementString("DataProtectionIgnored", ((int)objectAttribute.DataProtectionIgnored).ToString());

            Writer.WriteElementString("AllowNull", ((int)objectAttribute.AllowNull).ToString());

            Writer.WriteElementString("ValueType", ((int)objectAttribute.AttributeValueType).ToString());
            // Only decimal attributes get Precision and Scale; every other value type writes
            // neither.
            switch (objectAttribute.AttributeValueType)
            {
                case AttributeType.DecimalType:
                    Writer.WriteElementString("Precision", objectAttribute.Precision.ToString());
                    Writer.WriteElementString("Scale", objectAttribute.Scale.ToString());
                    break;
            }

            Writer.WriteElementString("AttributeLength", objectAttribute.AttributeLength.ToString());

            // Applies to non-virtual attributes whose relation's other side is a pickup value
            // class; these are also the only relation attributes IsIgnoredAttribute lets through.
            if (IsPickup(objectAttribute) && !objectAttribute.IsVirtual)
            {
                Writer.WriteElementString("PickupClass", objectAttribute.RelationOtherSide.ID.ToString());

                IRelation relation = objectAttribute.ImplementedRelation;
                // The pickup attribute is taken from the opposite side: if this attribute is the
                // left one, the right side's IDForVirtualRelation name is used; otherwise the left
                // side's is used, and nothing is written when there is no left attribute.
                if (objectAttribute == relation.LeftAttribute)
                    Writer.WriteElementString("PickupAttribute", relation.RightAttribute.IDForVirtualRelation.Name);
                else if (relation.LeftAttribute != null)
                    Writer.WriteElementString("PickupAttribute", relation.LeftAttribute.IDForVirtualRelation.Name);
            }

            // Any LanguageDependent value other than NotSupported is written as "1"; NotSupported
            // writes no element.
            if (objectAttribute.LanguageDependent != LanguageDependent.NotSupported)
            {
                Writer.WriteElementString("LanguageDependent", "1");
            }

            if (objectAttribute.DefaultValue != null)
            {
                Writer.WriteElementString("DefaultValue", objectAttribute.DefaultValue.ToString());
            }

            Writer.WriteEndElement();
        }

        /// <summary>
        /// Decides which attributes are left out of the export; conditions are checked in order and
        /// the first match returns true.
        /// </summary>
        private bool IsIgnoredAttribute(IAttribute objectAttribute)
        {
            if (((ObjectClass.ClassType == ObjectClassType.CustomCommonClass) || (ObjectClass.ClassType == ObjectClassType.SimpleCustomCommonClass)) ||
                (ObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass))
            {
                // In custom common, simple custom common and simple custom type classes, TypeID
                // and UsedInType are skipped, in any letter case.
                if (String.Compare(objectAttribute.Name, "TypeID", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                    String.Compare(objectAttribute.Name, "UsedInType", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }

            // "Expression-ObjectID" is matched in exact case, while "ID" matches in any case;
            // currency code attributes are skipped whatever their name.
            if (((String.CompareOrdinal(objectAttribute.Name, "Expression-ObjectID") == 0) ||
                (String.Compare(objectAttribute.Name, "ID", StringComparison.InvariantCultureIgnoreCase) == 0)) ||
                 (objectAttribute.AttributeValueType == AttributeType.CurrencyCode))
            {
                return true;
            }

            if (objectAttribute.IsTimeStamp == AttributeTimeStamp.TimeStamp)
            {
                return true;
            }

            // PickupValueClasses always have a virtual relation
            if (objectAttribute.ImplementedRelation != null && objectAttribute.RelationOtherSide != null && (objectAttribute.RelationOtherSide.ClassType != ObjectClassType.PickupValueClass ||
                 (objectAttribute.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass && objectAttribute.IsVirtual)))
            {
                // A relation attribute is kept only when its other side is a pickup value class
                // and it is not virtual; for example, a non-virtual attribute pointing at an
                // ordinary class is skipped, and so is a virtual one pointing at a pickup value
                // class.
                return true;
            }

            // A pickup value class skips its own Hidden attribute, in any letter case.
            if ((ObjectClass.ClassType == ObjectClassType.PickupValueClass) && (String.Compare(objectAttribute.Name, "Hidden", StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                return true;
            }

            return false;
        }

        private static bool IsPickup(IAttribute objectAttribute)
        {
            // Does not check IsVirtual; ExportAttribute adds that condition itself.
            if (objectAttribute.ImplementedRelation != null && objectAttribute.RelationOtherSide != null && objectAttribute.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass)
            {
                return true;
            }

            return false;
        }
    }
}
