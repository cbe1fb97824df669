/*
 * Exports one configuration item as a BasicSchemaObjectType document. SaveTypeSchemaToXml stores
 * the item and the writer, then SaveCreationSchema runs WriteContent. WriteContent writes the
 * shared basic elements, group membership and protection level, then the base class when it is a
 * simple custom type class. It then writes a BasicSchemaObjectTypeToClass element for each linked
 * class that is not a simple custom type class, and finally the auto-number settings if an
 * auto-number attribute is set.
 */
using System.Globalization;
using System.Linq;
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Export
{
    public class SchemaExporterType : SchemaExporter
    {
        protected IConfigurationItem ObjectType;

        protected override string StartElement => "BasicSchemaObjectType";

        internal void SaveTypeSchemaToXml(IConfigurationItem objectType, XmlWriter writer)
        {
            ObjectType = objectType;
            Writer = writer;

            SaveCreationSchema();
        }

        protected override void WriteContent()
        {
            WriteBasicSchemaElements(ObjectType);

            WriteGroupMembership(ObjectType);

            Writer.WriteElementString("ProtectionLevel", ((int)ObjectType.ProtectionLevel).ToString());
            // A base class of this kind is written only as BasedOnTypeClass, and the loop below
            // leaves out every link to a simple custom type class.
            if (ObjectType.BaseDataDefinition.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                Writer.WriteElementString("BasedOnTypeClass", ObjectType.BaseDataDefinition.ID.ToString());
            }
            foreach (IConfigurationItemToDataDefinition tc in ObjectType.ObjectTypeToClass.Where(tc => !(tc.RelatedDataDefinition.ClassType == ObjectClassType.SimpleCustomTypeClass)))
            {
                WriteTypeToClass(tc);
            }

            if (ObjectType.AutoNumberAttribute != null)
            {
                Writer.WriteElementString("AutoNumberAttribute", ObjectType.AutoNumberAttribute.ID.ToString());
                // Invariant formatting keeps the digit count independent of the current culture.
                Writer.WriteElementString("AutoNumberDigit", ObjectType.AutoNumberDigits.ToString(CultureInfo.InvariantCulture));
                // The three auto-number elements are written together, and only when
                // AutoNumberAttribute is set.
                Writer.WriteElementString("AutoNumberPrefix", ObjectType.AutoNumberPrefix);
            }
        }

        protected void WriteTypeToClass(IConfigurationItemToDataDefinition objectTypeToClass)
        {
            Writer.WriteStartElement("BasicSchemaObjectTypeToClass");
            Writer.WriteElementString("RelatedSchemaObjectClass", objectTypeToClass.RelatedDataDefinition.ID.ToString());
            Writer.WriteElementString("Cardinality", ((int)objectTypeToClass.RelatedClassCardinality).ToString());
            // OnDemandLoad is written, as its numeric value, only when it is Enabled; any other
            // setting writes no element.
            if (objectTypeToClass.OnDemandLoad == OnDemandLoad.Enabled)
            {
                Writer.WriteElementString("OnDemandLoad", ((int)objectTypeToClass.OnDemandLoad).ToString());
            }
            Writer.WriteElementString("ProtectionLevel", ((int)objectTypeToClass.ProtectionLevel).ToString());

            // For each link, every attribute in ObjectTypeToClassAttributes is scanned. The
            // relation meta info of matching attributes is nested inside this link's element, so
            // the work grows with the number of links times the number of attributes.
            foreach (IAttribute implementedAttribute in ObjectType.ObjectTypeToClassAttributes)
            {
                if ((implementedAttribute.ImplementedRelation != null) && (implementedAttribute.RelationOtherSide != null))
                {
                    // An attribute matches when its relation's other side is exactly this linked
                    // class and the relation has a type relation; attributes whose relation is
                    // NoTypeRelation contribute nothing.
                    if ((implementedAttribute.RelationOtherSide == objectTypeToClass.RelatedDataDefinition) && (implementedAttribute.ImplementedRelation.TypeRelation != TypeRelation.NoTypeRelation))
                    {
                        WriteMetaInfo(implementedAttribute.ImplementedRelation);
                    }
                }
            }

            Writer.WriteEndElement();
        }
    }
}
