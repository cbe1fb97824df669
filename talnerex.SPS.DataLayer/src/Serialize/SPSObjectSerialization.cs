/*
 * Reads and writes a whole object as one XML element for its type, holding one child per class
 * row. Deserialize reads the type element's ID, time zone and state. It either creates a new
 * object with that ID or loads the existing one with just the classes named in the XML. It then
 * makes sure each known class row exists, deletes rows marked deleted, and passes the remaining
 * class nodes to the base class, which fills the matching rows. Serialize writes the type element
 * with ID, time zone and created state, then one child per class row that the filter lets through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Xml;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// Serialization for objects.
    /// </summary>
    internal class SPSObjectSerialization : SerializationStrategy
    {
        private readonly SPSObject spsObject;

        public SPSObjectSerialization(SPSObject data)
            : base(data)
        {
            spsObject = data;
        }

        public override void Deserialize(XmlReader reader)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);

            XmlNode root = doc.SelectSingleNode("/*/*");
            // The type element must carry an ID attribute with Guid text; the element's name is
            // mapped to the type ID below.
            Guid id = new Guid(root.Attributes["ID"].Value);
            TimeZoneInfo timeZoneInfo = GetTimeOffset(root);
            SPSObject newObject;
            bool isNew = false;
            dataRelObject = this.dataObject as SPSDataRelationBase;
            // Class elements are the children of the type element; only those whose class exists
            // and is used in this type are processed, both when building the request and in the
            // loop below.
            XmlNodeList classes = doc.SelectNodes("/*/*/*");
            List<XmlNode> usedClasses = new List<XmlNode>();

            // A created object is made new with the given ID; otherwise it is loaded with only the
            // classes named in the XML.
            if (root.Attributes["state"] != null && root.Attributes["state"].Value == "created")
            {
                newObject = ObjectBroker.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName(root.Name), id);
                isNew = true;
            }
            else
            {
                ObjectRequest objectRequest = new ObjectRequest(SPSDataEngineSchemaReader.TypeGetIDFromName(root.Name), id, FragmentSelectOption.List);
                List<string> includeClasses = new List<string>();
                foreach (XmlNode classInXml in classes)
                {
                    if (!SPSDataEngineSchemaReader.ClassExists(classInXml.Name) || !SPSDataEngineSchemaReader.ClassUsedInType(classInXml.Name, root.Name))
                    {
                        continue;
                    }
                    else
                    {
                        // Each class is requested once even if it appears several times.
                        if (!includeClasses.Contains(classInXml.Name))
                        {
                            includeClasses.Add(classInXml.Name);
                            objectRequest.FragmentRequestList.Add(new FragmentRequestBase(classInXml.Name, ColumnSelectOption.All, ""));
                        }                        
                    }
                }
                // The loaded object supplies the rows that the XML values will later update.
                objectRequest.Load();
                newObject = objectRequest.SpsObject;
            }

            // The zone is set before conversion because the base class copies it to the wrapped
            // object and uses it to shift dateInvariant values back to UTC.
            newObject.SerializationTimeZoneInfo = timeZoneInfo;

            foreach (XmlNode classInXml in classes)
            {
                if (!SPSDataEngineSchemaReader.ClassExists(classInXml.Name) || !SPSDataEngineSchemaReader.ClassUsedInType(classInXml.Name, root.Name))
                {
                    continue;
                }

                usedClasses.Add(classInXml);

                string className = classInXml.Name;
                XmlNode idNode = classInXml.SelectSingleNode("./ID");
                if (idNode == null)
                {
                    throw new SerializationException(ResourceHelper.GetString(typeof(SPSObjectSerialization), "StructureIncorrect", className));
                }

                // For a created object, a class row that does not yet carry the XML ID is given
                // it, so the lookup that follows finds that row instead of adding a second one.
                Guid classID = new Guid(classInXml.SelectSingleNode("./ID").InnerText);

                // Check for an new object and then fix the id!
                if (isNew && newObject[className, classID] == null && newObject[className] != null)
                    newObject[className]["ID"] = classID;

                // Missing rows are created so ConvertXmlToObject has a row to fill.
                if ((classInXml.Attributes["state"] != null && classInXml.Attributes["state"].Value == "created") || newObject[className, classID] == null)
                {
                    DataRow row = newObject.CreateFragment(className, classID);
                    newObject.AddFragment(className, row);
                }

                // The stored fragment is deleted and its row dropped, yet the node stays in
                // usedClasses; with the row gone, LoadClass finds no match and writes nothing.
                if (classInXml.Attributes["state"] != null && classInXml.Attributes["state"].Value == "deleted")
                {
                    SPSFragment fragment = ObjectBroker.GetFragment(SPSDataEngineSchemaReader.ClassGetIDFromName(className), classID);
                    fragment.Delete();
                    // The row is removed after the stored fragment is deleted; it must exist here,
                    // which the creation step above ensures.
                    newObject.ObjectDataSet.Tables[className].Rows.Remove(newObject[className, classID]);
                }
            }

            // The base class replaces the wrapped object's data set with the new object's, then
            // updates each row whose ID matches a class node.
            ConvertXmlToObject(usedClasses, newObject);
        }

        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement(SPSDataEngineSchemaReader.TypeGetNameFromID(spsObject.TypeID));

            writer.WriteAttributeString("ID", spsObject.ID.ToString());
            writer.WriteAttributeString("TimeZoneInfo", spsObject.SerializationTimeZoneInfo.Id);

            // Row 0 must exist when the table is set, or this throws.
            if (spsObject.TypeClassTable != null && spsObject.TypeClassTable.Rows[0].RowState == DataRowState.Added)
                writer.WriteAttributeString("state", "created");

            // Classes come from the schema for the type, not from the data set; a class with no
            // table in the data set writes nothing in ConvertObjectToXml.
            Guid[] classes = SPSDataEngineSchemaReader.TypeGetClasses(spsObject.TypeID);

            foreach (Guid classInfo in classes)
            {
                string className = SPSDataEngineSchemaReader.ClassGetNameFromID(classInfo);
                if (className == null || className == "")
                    continue;

                // NoFilter and Add modes write every class; other modes write only the classes
                // named in the class filter.
                if (filter.FilterMode == Mode.NoFilter || filter.FilterMode == Mode.Add || (filter.ClassFilterExists && filter.IsClass(className)))
                    ConvertObjectToXml(new ClassInfo(className, classInfo), writer);
            }

             // Closes the type element opened at the start, so it encloses all class rows.
             writer.WriteEndElement();
        }
    }
}
