/*
 * Base for the XML serialization strategies. It keeps the data object, an ObjectFilter built from
 * the object's SerializationFilter, and one XmlDocument used to create elements. Writing goes
 * class by class through ConvertObjectToXml, which renders each table row with a
 * SerializationAttributeHelper and copies it into the writer as raw XML. Reading goes through
 * ConvertXmlToObject, which takes over a fresh object's data set and time zone, finds rows by
 * their ID element and applies each child element in LoadAttribute, which understands the
 * relatedList, relatedAttribute, pickupAttribute, dateInvariant and plain shapes the helper
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace talnerex.SPS.DataLayer.Serialize
{

    internal abstract class SerializationStrategy
    {
        protected ObjectFilter filter;
        protected SPSDataBase dataObject;
        /// <summary>
        /// Relation source, taken from dataObject while writing. LoadAttribute skips relation
        /// elements while this is null.
        /// </summary>
        protected SPSDataRelationBase dataRelObject;

        /// <summary>
        /// Elements created here are not added to the document; their OuterXml is written to the
        /// writer instead.
        /// </summary>
        protected XmlDocument xmlDocument = new XmlDocument();

        public SerializationStrategy(SPSDataBase data)
        {
            this.dataObject = data;
            filter = new ObjectFilter(data.SerializationFilter);
        }
        public abstract void Deserialize(XmlReader reader);
        public virtual void Serialize(XmlWriter writer)
        {

        }
        /// <summary>
        /// Returns null, so SerializationManager.GetSchema offers no schema.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }


        protected void ConvertObjectToXml(ClassInfo classInfo, XmlWriter writer)
        {
            ConvertObjectToXml(classInfo, writer, null);
        }

        protected void ConvertObjectToXml(ClassInfo classInfo, XmlWriter writer, Dictionary<string,string> additioanlAttributes)
        {
            // A class without a table in the data set writes nothing.
            if (dataObject.BaseDataSet.Tables[classInfo.Name] == null)
                return;
            SPSReaderAttributeCollection attributes = SPSDataEngineSchemaReader.ClassAttributeCollection(classInfo.ID);

            // Skip it when no attributes are included
            if (attributes != null && attributes.Count != 0)
            {
                // Create a helper class for serialization purpos
                SerializationAttributeHelper helper = new SerializationAttributeHelper(attributes, classInfo, filter, xmlDocument, dataObject.SerializationTimeZoneInfo);
                // Each row becomes one element named after the class. One helper serves every row,
                // so its attribute lists and cached extra columns are worked out once per class.
                int rowCount = dataObject.BaseDataSet.Tables[classInfo.Name].Rows.Count;
                // Serialize each row!
                for (int i = 0; i < rowCount; i++)
                {
                    // Create an object tag with name
                    XmlElement node = xmlDocument.CreateElement(classInfo.Name);

                    helper.WriteAttributes(node, dataObject.BaseDataSet.Tables[classInfo.Name].Rows[i]);

                    // Relations are written only when the data object also carries relation data.
                    dataRelObject = dataObject as SPSDataRelationBase;
                    if (dataRelObject != null)
                        helper.WriteRelations(node, dataObject.BaseDataSet.Tables[classInfo.Name].Rows[i], dataRelObject);

                    // Write additional attributes
                    if (additioanlAttributes != null)
                    {
                        // Extra attributes, such as the fragment list's objectID, go on the
                        // element itself as XML attributes rather than as child elements.
                        foreach (string xmlAttrName in additioanlAttributes.Keys)
                        {
                            node.SetAttributeNode(xmlAttrName, "").Value = additioanlAttributes[xmlAttrName];
                        }
                    }

                    // Write all additional columns to the create xml node
                    helper.WriteAdditionalColumns(node, dataObject.BaseDataSet.Tables[classInfo.Name].Rows[i]);

                    // Add node to stream
                    writer.WriteRaw(node.OuterXml);
                }
            }
        }

        /// <summary>
        /// Takes over freshObj's data set and time zone, then applies every given class element to
        /// the matching rows, changing them in place.
        /// </summary>
        protected void ConvertXmlToObject(List<XmlNode> fragments, SPSDataBase freshObj)
        {
            CopyObject(freshObj, dataObject);
            foreach (XmlNode cls in fragments)
            {
                LoadClass(cls);
            }
        }

        private void LoadClass(XmlNode cls)
        {
            string className = cls.Name;

            // Rows are found by the ID child element; without one the class cannot be matched and
            // deserialization fails.
            XmlNode idAtt = cls.SelectSingleNode("./ID");
            if (idAtt == null)
                throw new SerializationException(ResourceHelper.GetString(typeof(SerializationStrategy), "CannotDeserializeIDAttribute", className));

            Guid id = new Guid(cls.SelectSingleNode("./ID").InnerText);

            // Each row of the table named after the element whose ID matches receives every child
            // element.
            foreach (DataRow row in dataObject.BaseDataSet.Tables[className].Rows)
            {

                if ((Guid)row["ID"] == id)
                {
                    foreach (XmlNode attr in cls.SelectNodes("./*"))
                    {
                        LoadAttribute(attr, row, className);
                    }
                }
            }
        }

        private void LoadAttribute(XmlNode attr, DataRow fragment, string className)
        {

            // Switch for Lists (1:n relation)
            if (attr.Attributes["type"] != null && attr.Attributes["type"].Value == "relatedList")
            {
                // Relation elements need relation data; without it they are skipped silently.
                if (dataRelObject == null)
                    return;

                // The relation attribute is the list element's name without -List, which reverses
                // how WriteRelations builds it.
                string relationAttributeName = attr.Name.Replace("-List", "");
                System.Collections.ArrayList references = dataRelObject.Related[className, relationAttributeName].GetRef((Guid)fragment["ID"]);

                // ids in xml
                System.Collections.ArrayList newIds = new System.Collections.ArrayList();
                foreach (XmlNode relatedObjectNode in attr.SelectNodes("./*"))
                {
                    // A child with a missing or empty ID counts as Guid.Empty, while a malformed
                    // id fails the whole load.
                    string idAttribute = relatedObjectNode.Attributes["ID"] != null ? relatedObjectNode.Attributes["ID"].Value : string.Empty;
                    Guid id = Guid.Empty;
                    try
                    {
                        if (!string.IsNullOrEmpty(idAttribute))
                            id = new Guid(idAttribute);
                    }
                    catch (FormatException)
                    {
                        throw new SerializationException(ResourceHelper.GetString(typeof(SerializationStrategy), "DeSerializeObjectIDToGuid", idAttribute));
                    }
                    newIds.Add(id);
                }

                List<Guid> deleted = new List<Guid>();

                // Compares the stored references with the XML. Ids found in both stay, stored ids
                // missing from the XML are removed, and XML ids left over are added. With stored A
                // and B and XML B and C, A is removed and C is added.
                foreach (Guid refId in references)
                {
                    if (newIds.Contains(refId))
                        newIds.Remove(refId);
                    else
                        deleted.Add(refId);
                }

                foreach (Guid guid in deleted)
                {
                    dataRelObject.Related[className, relationAttributeName].RemoveRef(guid, (Guid)fragment["ID"]);
                }

                // Remaining are new References
                foreach (Guid guid in newIds)
                {
                    dataRelObject.Related[className, relationAttributeName].AddRef(guid, (Guid)fragment["ID"]);
                }
            }

            // 1:1 relationship
            else if (attr.Attributes["type"] != null && attr.Attributes["type"].Value == "relatedAttribute")
            {
                if (dataRelObject == null)
                    return;

                // A missing or empty ID yields Guid.Empty, which removes an existing link.
                string idAttribute = attr.Attributes["ID"] != null ? attr.Attributes["ID"].Value : string.Empty;
                Guid id = Guid.Empty;
                try
                {
                    if (!string.IsNullOrEmpty(idAttribute))
                        id = new Guid(idAttribute);
                }
                catch (FormatException)
                {
                    throw new SerializationException(ResourceHelper.GetString(typeof(SerializationStrategy), "DeSerializeObjectIDToGuid", idAttribute));
                }

                System.Collections.ArrayList reference = dataRelObject.Related[className, attr.Name].GetRef((Guid)fragment["ID"]);

                // Make sure there is only one ID
                if (reference.Count == 0)
                {
                    // With no stored link, the id is added as it is.
                    dataRelObject.Related[className, attr.Name].AddRef(id, (Guid)fragment["ID"]);
                }
                else
                {
                    // If the IDs are different remove old and add new one!
                    if (id != (Guid)reference[0] && id != Guid.Empty)
                    {
                        // A different non-empty id replaces the stored link; the same id changes
                        // nothing.
                        dataRelObject.Related[className, attr.Name].RemoveRef((Guid)reference[0], (Guid)fragment["ID"]);
                        dataRelObject.Related[className, attr.Name].AddRef(id, (Guid)fragment["ID"]);
                    }

                    // An empty ID removes the old link.
                    if (id == Guid.Empty)
                    {
                        // It is a delete request!!
                        dataRelObject.Related[className, attr.Name].RemoveRef((Guid)reference[0], (Guid)fragment["ID"]);
                    }
                }
            }
            else if (attr.Attributes["type"] != null && attr.Attributes["type"].Value == "pickupAttribute")
            {
                // Only the value attribute counts, parsed as an integer key. The display text is
                // ignored, and an empty value leaves the field unchanged.
                if (attr.Attributes["value"].Value != null && attr.Attributes["value"].Value != "")
                    fragment[attr.Name] = Convert.ToInt32(attr.Attributes["value"].Value);
            }
            // Normal attribute
            else
            {
                // ID is skipped because it only served to find the row.
                if (attr.Name == "ID")
                    return;

                // An empty element on an empty field changes nothing.
                if ((fragment[attr.Name] is DBNull || fragment[attr.Name] == null) && attr.InnerText == "")
                    return;

                if (attr.Attributes["dateInvariant"] != null)
                {
                    XmlAttribute xmlAttributeInvariant = attr.Attributes["dateInvariant"];
                    if (!string.IsNullOrEmpty(xmlAttributeInvariant.Value))
                    {
                        // Reverses WriteAttributes: the invariant text is read as a time in the
                        // serialization zone and shifted back to UTC, unless that zone is UTC.
                        DateTime parsed = DateTime.ParseExact(xmlAttributeInvariant.InnerText, SerializationAttributeHelper.InvariantString, CultureInfo.InvariantCulture);
                        parsed = DateTime.SpecifyKind(parsed, DateTimeKind.Unspecified);
                        if (dataObject.SerializationTimeZoneInfo != TimeZoneInfo.Utc)
                        {
                            parsed = TimeZoneInfo.ConvertTimeToUtc(parsed, dataObject.SerializationTimeZoneInfo);
                        }
                        fragment[attr.Name] = parsed;
                    }
                    else
                    {
                        // An empty dateInvariant falls back to the element text.
                        fragment[attr.Name] = attr.InnerText;
                    }
                }
                else
                {
                    // Empty text clears a filled field to DBNull; otherwise the element text is
                    // stored.
                    if(!(fragment[attr.Name] is DBNull) && fragment[attr.Name] != null && attr.InnerText == "")
                    {
                        fragment[attr.Name] = DBNull.Value;
                    }
                    else fragment[attr.Name] = attr.InnerText;
                }
            }
        }

        private void CopyObject(SPSDataBase source, SPSDataBase destination)
        {
            destination.BaseDataSet = source.BaseDataSet;
            destination.SerializationTimeZoneInfo = source.SerializationTimeZoneInfo;
        }

        protected TimeZoneInfo GetTimeOffset(XmlNode objNode)
        {
            // Defaults to UTC. A TimeZoneInfo attribute on the node selects a system zone by id,
            // and FindSystemTimeZoneById throws for an unknown id.
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.Utc;
            if (objNode.Attributes["TimeZoneInfo"] != null)
            {
                timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(objNode.Attributes["TimeZoneInfo"].Value);
            }
            return timeZoneInfo;
        }
    }
}
