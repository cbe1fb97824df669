/*
 * Writes one schema item as an XML document shaped as NewDataSet, then the subclass's
 * StartElement, then the item's content. The three Save methods differ only in the callback that
 * WriteToXml runs between the opening and closing elements: full creation content, update content
 * or a deletion marker. Each Save method clears the callback after the write returns. Writer must
 * already be set before a Save method is called; the protected helpers write identifiers, meta
 * info, culture display names and group membership into the open element.
 */
using System;
using System.Xml;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Export
{
    public abstract class SchemaExporter
    {
        protected XmlWriter Writer;

        /// <summary>
        /// Holds the content callback for the WriteToXml call in progress; it is null between Save
        /// calls, so WriteToXml must only be reached through a Save method.
        /// </summary>
        private Action _writeContentAction;

        protected abstract string StartElement { get; }

        protected abstract void WriteContent();

        protected virtual void WriteUpdateContent()
        {
        }

        public void SaveDeletion(Guid? id, string name)
        {
            // Both the id and a non-empty name are required before anything is written; a null or
            // empty name fails even when an id is given.
            if (!id.HasValue || String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot generate script for deletion of item " + name + ", schema info for deletion is missing");
            }
            // A deletion document holds only ID, Name and ActionOnImport set to "delete" inside
            // the StartElement.
            _writeContentAction = () => WriteDeleteContent(id.Value, name);
            // Uses the Writer already stored on the instance; a subclass must have assigned it
            // first.
            WriteToXml(Writer);
            _writeContentAction = null;
        }

        protected void SaveUpdateSchema()
        {
            _writeContentAction = WriteUpdateContent;
            WriteToXml(Writer);
            _writeContentAction = null;
        }


        protected void SaveCreationSchema()
        {
            _writeContentAction = WriteContent;
            WriteToXml(Writer);
            _writeContentAction = null;
        }

        private void WriteDeleteContent(Guid id, string name)
        {
            WriteIdentifierElements(id, name);
            Writer.WriteElementString("ActionOnImport", "delete");
        }

        private void WriteToXml(XmlWriter writer)
        {
            Writer = writer;
            // The argument true writes standalone="yes" in the XML declaration.
            Writer.WriteStartDocument(true);
            Writer.WriteStartElement("NewDataSet");
            Writer.WriteStartElement(StartElement);

            // Runs between the two start elements, so content lands inside StartElement, which
            // sits inside NewDataSet.
            _writeContentAction();
            Writer.WriteEndElement();
            Writer.WriteEndElement();
            Writer.WriteEndDocument();
        }

        protected void WriteMetaInfo(ISchemaItem schemaClass)
        {
            // Writes one Schema-MetaInfo element with Name and Value for each entry; an empty
            // MetaInfo writes nothing.
            foreach (IMetaInfo metaInfoItem in schemaClass.MetaInfo)
            {
                Writer.WriteStartElement("Schema-MetaInfo");
                Writer.WriteElementString("Name", metaInfoItem.Name);
                Writer.WriteElementString("Value", metaInfoItem.Value);
                Writer.WriteEndElement();
            }
        }

        protected void AddMetaInfoElement(ISchemaItem item, string metaInfoName)
        {
            // Writes only entries whose Name matches exactly, with case-sensitive comparison;
            // there may be several or none.
            foreach (IMetaInfo metaInfoItem in item.MetaInfo.Where(m => m.Name == metaInfoName))
            {
                Writer.WriteStartElement("Schema-MetaInfo");
                Writer.WriteElementString("Name", metaInfoItem.Name);
                Writer.WriteElementString("Value", metaInfoItem.Value);
                Writer.WriteEndElement();
            }
        }

        protected void DeleteMetaInfoElementIfNotSet(ISchemaItem item, string metaInfoName)
        {
            // All is true for an empty MetaInfo as well, so a missing entry of that name always
            // produces a Name plus ActionOnImport "delete" element and no Value.
            if (item.MetaInfo.All(m => m.Name != metaInfoName))
            {
                Writer.WriteStartElement("Schema-MetaInfo");
                Writer.WriteElementString("Name", metaInfoName);
                Writer.WriteElementString("ActionOnImport", "delete");
                Writer.WriteEndElement();
            }
        }

        protected void WriteCultureInfo(ISchemaItem schemaClass)
        {
            int neutralLCID = SPSDataEngine.Instance().InvariantCulture.LCID;

            // Invariant-culture values go directly into the current element; every other LCID gets
            // its own nested element.
            Writer.WriteElementString("Description", schemaClass.Description);

            WriteCultureNodesForLcid(schemaClass, neutralLCID);

            foreach (int lcid in schemaClass.CultureValueLCIDs)
            {
                // The invariant LCID was written above, so it is skipped here to avoid writing it
                // twice.
                if (lcid == neutralLCID)
                {
                    continue;
                }

                // The element name is the item's InstanceClassName followed by "-CI"; for LCID
                // 1031 it holds LCID 1031 and that culture's DisplayName if one exists.
                Writer.WriteStartElement(schemaClass.InstanceClassName + "-CI");
                Writer.WriteElementString("LCID", lcid.ToString());

                WriteCultureNodesForLcid(schemaClass, lcid);

                Writer.WriteEndElement();
            }
        }

        protected void WriteCultureNodesForLcid(ISchemaItem schemaClass, int neutralLcid)
        {
            // DisplayName is written only when the item has one for this LCID, so a culture
            // element may contain only its LCID.
            if (schemaClass.ContainsDisplayName(neutralLcid))
            {
                Writer.WriteElementString("DisplayName", schemaClass.GetDisplayName(neutralLcid));
            }
        }

        protected void WriteBasicSchemaElements(ISchemaItem schemaClass)
        {
            WriteIdentifierElements(schemaClass.ID, schemaClass.Name);

            // The enum is written as its numeric value, not its name.
            Writer.WriteElementString("IsSchemaObject", ((int)schemaClass.IsSchemaObject).ToString());

            WriteMetaInfo(schemaClass);
            WriteCultureInfo(schemaClass);
        }

        protected void WriteIdentifierElements(Guid id, string name)
        {
            Writer.WriteElementString("ID", id.ToString());
            Writer.WriteElementString("Name", name);
        }

        protected void WriteElementStringIfNotNull(string name, Guid content)
        {
            // Guid.Empty counts as unset, and then no element is written.
            if (content != Guid.Empty)
            {
                Writer.WriteElementString(name, content.ToString());
            }
        }

        protected void WriteElementStringIfNotFalse(string name, bool content)
        {
            // False writes no element; true writes "1".
            if (content)
            {
                Writer.WriteElementString(name, "1");
            }
        }

        protected void WriteGroupMembership(ISchemaItem schemaItem)
        {
            var groupMember = schemaItem as IObjectGroupMember;
            // Items that are not group members write no group elements.
            if (groupMember == null)
                return;

            if (groupMember.PrimaryGroup != null)
            {
                Writer.WriteElementString("PrimaryGroup", groupMember.PrimaryGroup.ID.ToString());
            }

            // Each secondary group becomes an empty SecondaryGroup element carrying the group ID
            // as the GroupID attribute, unlike the primary group, which is element text.
            foreach (ObjectGroup group in groupMember.SecondaryGroups)
            {
                Writer.WriteStartElement("SecondaryGroup");
                Writer.WriteAttributeString("GroupID", group.ID.ToString());
                Writer.WriteEndElement();
            }
        }
    }
}
