/*
 * Exports one relation as a BasicSchemaObjectRelation document. SaveRelationSchemaToXml stores the
 * relation and the writer, then SaveCreationSchema runs WriteContent. WriteContent writes the
 * shared basic elements, the many-to-many table name where it applies and the numeric relation
 * kinds, then one BasicSchemaAttributeClass element per side, marked with a Side attribute of Left
 * or Right.
 */
using System.Xml;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Export
{
    public class SchemaExporterRelation : SchemaExporter
    {
        protected IRelation ObjectRelation;
        
        protected override string StartElement => "BasicSchemaObjectRelation";

        internal void SaveRelationSchemaToXml(IRelation objectRelation, XmlWriter writer)
        {
            ObjectRelation = objectRelation;
            Writer = writer;

            SaveCreationSchema();
        }

        protected override void WriteContent()
        {
            WriteBasicSchemaElements(ObjectRelation);
            // Only many-to-many relations write DBNMTableName, taken from the main table of the
            // class that owns RightNMAttribute.
            if (ObjectRelation.RelationClass == ObjectRelationType.ManyToMany)
            {
                Writer.WriteElementString("DBNMTableName", ObjectRelation.RightNMAttribute.BelongsToSchemaObjectClass.MainTableName);
            }
            Writer.WriteElementString("DBRelation", ((int)ObjectRelation.DBRelation).ToString());
            Writer.WriteElementString("RelationClass", ((int)ObjectRelation.RelationClass).ToString());

            Writer.WriteStartElement("BasicSchemaAttributeClass");
            // The Side attribute must be written straight after WriteStartElement, before any
            // child content.
            Writer.WriteAttributeString("Side", "Left");
            WriteAttributeElementForRelation(ObjectRelation.LeftAttribute);
            Writer.WriteEndElement();

            Writer.WriteStartElement("BasicSchemaAttributeClass");
            Writer.WriteAttributeString("Side", "Right");
            WriteAttributeElementForRelation(ObjectRelation.RightAttribute);
            // Only the right side carries DefaultValue, and only when it is not null; the left
            // element never has one.
            if (ObjectRelation.RightAttribute.DefaultValue != null)
            {
                Writer.WriteElementString("DefaultValue", ObjectRelation.RightAttribute.DefaultValue.ToString());
            }
            Writer.WriteEndElement();
        }

        private void WriteAttributeElementForRelation(IAttribute attribute)
        {
            Writer.WriteElementString("ID", attribute.ID.ToString());
            Writer.WriteElementString("Name", attribute.Name);
            // The owning class is written by its ID, not its name.
            Writer.WriteElementString("BelongsToSchemaObjectClass", attribute.BelongsToSchemaObjectClass.ID.ToString());

            WriteMetaInfo(attribute);
            WriteCultureInfo(attribute);
        }
    }
}
