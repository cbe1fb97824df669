/*
 * Holds the address-book settings for one contact type and converts them to and from XML. It also
 * keeps their column list in step with the SPSContactColumnClassBase fragments of the global
 * configuration object, matched by ContactType. Attributes is left out of the XML, so after
 * Deserialize the list has to be filled with LoadContactAttributes and saved back with
 * UpdateContactAttributes. The parameterless overloads fetch the fixed global configuration object
 * themselves, and the parameterless update also saves it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using talnerex.SPS.DataLayer;
using Valnonex.Contracts.Platform.Data.AddressBook;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    #region Address Book Contact Settings
    /// <summary>
    /// Contact Settings Class for Addresss Book
    /// </summary>
    [Serializable]
    public sealed class ContactSettings
    {
        private const string _spsContactColumnClassBase = "SPSContactColumnClassBase";
        /// <summary>
        /// Get/Set A flag to indicate whether the contact list is visible or not
        /// </summary>
        public bool Visible { get; set; }
        /// <summary>
        /// Get/Set A list of statuses to hide in the contact list
        /// </summary>
        public int[] HiddenStatuses { get; set; }
        /// <summary>
        /// Get/Set the base query used by the contact list
        /// </summary>
        public string BaseWhereCondition { get; set; }
        /// <summary>
        /// Get/Set the display expression of the contacts
        /// </summary>
        public string DisplayExpression { get; set; }
        /// <summary>
        /// Get/Set the photo of the contact
        /// </summary>
        public string Photo { get; set; }
        /// <summary>
        /// Get/Set the mapping type of the contact
        /// </summary>
        public AddressMappingType MappingType { get; set; }
        /// <summary>
        /// Get/Set the contact type of the contact
        /// </summary>
        public ContactType ContactType { get; set; }
        /// <summary>
        /// Gets/Sets the list of columns for the contact
        /// </summary>
        [XmlIgnore]
        public List<ContactAttribute> Attributes { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ContactSettings()
        {
            // Both collections start empty rather than null, so callers and the serializer can
            // enumerate them straight away.
            Attributes = new List<ContactAttribute>();
            HiddenStatuses = new int[0];
        }
    
        /// <summary>
        /// Deserialzes Contact Object From String
        /// </summary>
        /// <param name="strObject">Serialized XML string</param>
        /// <returns>Deserialized Object</returns>
        public static ContactSettings Deserialize(String strObject)
        {
            // Any read or type error is swallowed after a debug trace, so malformed XML gives null
            // rather than an exception.
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(strObject)))
                {
                    var xmls = new XmlSerializer(_thisType);
                    return xmls.Deserialize(reader) as ContactSettings;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Serializes the object as XML string format
        /// </summary>
        /// <param name="settingObject">The object to be serialized</param>
        /// <returns>A string that contains Serialized XML</returns>
        public static String Serialize(ContactSettings settingObject)
        {
            // A null object gives null instead of throwing.
            return settingObject != null ? settingObject.Serialize() : null;
        }

        /// <summary>
        /// Loads Contact Attributes
        /// </summary>
        public void LoadContactAttributes()
        {
            SPSObject global = CreateGlobalConfigObject();
            LoadContactAttributes(global);
        }
        /// <summary>
        /// Loads Contact Attributes
        /// </summary>
        /// <param name="global">Global Configuration Object</param>
        public void LoadContactAttributes(SPSObject global)
        {
            // Nothing changes when the object is null or its data set lacks the column table, so
            // Attributes keeps its earlier contents.
            if (global != null && global.ObjectDataSet.Tables.Contains(_spsContactColumnClassBase))
            {
                int count = global.GetFragmentCount(_spsContactColumnClassBase);
                // With no fragments at all, Attributes is also left unchanged. With fragments but
                // none of this ContactType, it is replaced by an empty list.
                if (count > 0)
                {
                    List<ContactAttribute> attributes = new List<ContactAttribute>();
                    for (int i = 0; i < count; i++)
                    {
                        var dr = global[_spsContactColumnClassBase, i];
                        // Only rows whose ContactType matches this instance's are taken, because
                        // one table holds the columns of several contact types.
                        if (!dr.IsNull("ContactType") && (int)dr["ContactType"] == (int)ContactType)
                        {
                            attributes.Add(new ContactAttribute()
                            {
                                Id = ConvertHelper.ParseGuid(dr["ID"]),
                                Name = ConvertHelper.ParseString(dr["Name"], ""),
                                DisplayName = ConvertHelper.ParseString(dr["DisplayName"], ""),
                                Index = ConvertHelper.ParseInt(dr["Index"], 0),
                                ColumnClassName = ConvertHelper.ParseString(dr["ColumnClassName"], null),
                                ColumnDisplayExpression = ConvertHelper.ParseString(dr["ColumnDisplayExpression"], null),
                                Type = (ContactAttributeType)ConvertHelper.ParseInt(dr["ContactColumnType"], 0),
                            });
                        }
                    }
                    Attributes = attributes;
                }
            }
        }
        /// <summary>
        /// Updates Contact Attributes
        /// </summary>
        public void UpdateContactAttributes()
        {
            // Unlike the overload below, this one saves the changes by calling Update on the
            // object it fetched.
            SPSObject global = CreateGlobalConfigObject();
            UpdateContactAttributes(global);
            global.Update();
        }
        /// <summary>
        /// Updates Contact Attributes
        /// </summary>
        /// <param name="global">Global Configuration Object</param>
        public void UpdateContactAttributes(SPSObject global)
        {
            if (global != null)
            {
                // Loads the column fragments when they are not yet in the object's data set, so
                // the matching below sees the stored rows.
                if (!global.ObjectDataSet.Tables.Contains(_spsContactColumnClassBase))
                {
                    var request = new ObjectRequest(global, _spsContactColumnClassBase);
                    request.Load();

                }
                var handledRows = new List<DataRow>();
                int count = global.GetFragmentCount(_spsContactColumnClassBase);
                if (global.GetFragmentCount(_spsContactColumnClassBase) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        DataRow row = global[_spsContactColumnClassBase, i];
                        // Every live row of this contact type is marked with ContactType -1. Rows
                        // reused below get their real type back, and any still at -1 afterwards
                        // are deleted.
                        if (row.RowState != DataRowState.Deleted && !row.IsNull("ContactType") && (int)row["ContactType"] == (int)ContactType)
                        {
                            row["ContactType"] = -1;
                            handledRows.Add(row);
                        }
                    }
                }

                foreach (ContactAttribute localizedColumn in Attributes)
                {
                    DataRow fragment = null;
                    // A stored row is reused only when both Name and ID match the attribute. When
                    // several rows share the name, SingleOrDefault picks the one with the
                    // attribute's ID and throws if more than one carries it.
                    List<DataRow> rows = handledRows.FindAll(r => r["Name"].Equals(localizedColumn.Name));
                    if (rows.Count > 1)
                    {
                        fragment = rows.SingleOrDefault(r => (Guid)r["ID"] == localizedColumn.Id);
                    }
                    if (rows.Count == 1 && localizedColumn.Id.Equals(rows[0]["ID"]))
                    {
                        fragment = rows[0];
                    }

                    // With no match, a new fragment is added. If a marked row under another name
                    // already holds the attribute's ID, the new fragment gets a fresh ID instead.
                    // Otherwise it keeps the attribute's ID.
                    if (fragment == null)
                    {
                        fragment = handledRows.Exists(r => (Guid)r["ID"] == localizedColumn.Id) ?
                            global.CreateFragment(_spsContactColumnClassBase) :
                            global.CreateFragment(_spsContactColumnClassBase, localizedColumn.Id);
                        global.AddFragment(_spsContactColumnClassBase, fragment);
                    }

                    fragment["Name"] = localizedColumn.Name;
                    fragment["DisplayName"] = localizedColumn.DisplayName;
                    // Writing the real type back clears the -1 mark, which keeps this row from
                    // being deleted below.
                    fragment["ContactType"] = (int)ContactType;
                    fragment["Index"] = localizedColumn.Index;
                    fragment["ColumnDisplayExpression"] = localizedColumn.ColumnDisplayExpression;
                    fragment["ContactColumnType"] = (int)localizedColumn.Type;
                    fragment["ColumnClassName"] = localizedColumn.ColumnClassName;
                    
                }

                // Deletes the rows of this type whose columns no longer appear in Attributes.
                foreach (DataRow row in handledRows.Where(r => (int)r["ContactType"] == -1))
                {
                    row.Delete();
                }
            }
        }

        /// <summary>
        /// Serializes the object as XML string format
        /// </summary>
        /// <returns>A string that contains Serialized XML</returns>
        public String Serialize()
        {
            // The class carries [Serializable], so this check passes for it.
            if (_thisType.IsSerializable)
            {
                try
                {
                    // Any serializer error is swallowed, and the method then returns null.
                    var stringWriter = new StringWriter();
                    using (var writer = XmlWriter.Create(stringWriter))
                    {
                        new XmlSerializer(_thisType).Serialize(writer, this);
                        return stringWriter.ToString();
                    }
                }
                catch (Exception)
                {                    
                }
            }
            return null;
        }
        /// <summary>
        /// Loads the global configuration object by a fixed ID together with the type ID of
        /// SPSGlobalConfigurationType.
        /// </summary>
        private static SPSObject CreateGlobalConfigObject()
        {
            var id = new Guid("CC0EA0CD-A84A-487C-AE1D-A68EF33E7DE1");
            var typeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSGlobalConfigurationType");
            return ObjectRequest.GetSPSObject(typeId, id);
        }

        /// <summary>
        /// One cached Type value used by both serializer calls.
        /// </summary>
        private static readonly Type _thisType = typeof(ContactSettings);
    }
    #endregion
}
