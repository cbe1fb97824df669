/*
 * Turns one data row of a class into XML child elements. The elements fall into three groups,
 * chosen once in the constructor: filtered attribute values, references to related objects, and
 * extra columns that are not in the class schema. The caller builds one instance per class and,
 * for each row, calls WriteAttributes, then WriteRelations when relation data exists, then
 * WriteAdditionalColumns, all appending to one element made from the shared XmlDocument. Numbers,
 * dates and currency amounts also get culture-invariant forms so that
 * SerializationStrategy.LoadAttribute can read them back, and dates are shifted into the
 * configured time zone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer.Schema;
using System.Xml;
using System.Globalization;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// A private helper class for serialization purpose of the attributes.
    /// </summary>
    internal class SerializationAttributeHelper
    {
        /// <summary>
        /// Attributes written by WriteAttributes: filtered plain values, the ID, currency code
        /// columns, and relations shown through a pickup table.
        /// </summary>
        private readonly List<SPSReaderAttribute> _normalAttributes = new List<SPSReaderAttribute>();

        /// <summary>
        /// Relation attributes without a pickup, written as id references by WriteRelations. Only
        /// those the filter names as related attributes are added here.
        /// </summary>
        private readonly List<SPSReaderAttribute> _relatedAttributes = new List<SPSReaderAttribute>();

        /// <summary>
        /// Extra column names to write, keyed by class name. The constructor copies the filter's
        /// dictionary into a new one, so entries that WriteAdditionalColumns adds later do not land
        /// in the filter's own dictionary.
        /// </summary>
        private readonly Dictionary<string, List<string>> _additionalColumns = new Dictionary<string, List<string>>();
        private ClassInfo _classInfo;
        private ObjectFilter _filter;

        private readonly XmlDocument _xmlDocument;

        /// <summary>
        /// Culture-independent date pattern, shared with the deserializer, which parses the
        /// dateInvariant attribute against it with ParseExact.
        /// </summary>
        public const string InvariantString = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// Zone in which dates are written. Stored values are treated as UTC and shifted into this
        /// zone.
        /// </summary>
        private readonly TimeZoneInfo _timeZoneInfo;

        /// <summary>
        /// Sorts each schema attribute into _normalAttributes, _relatedAttributes or neither, using
        /// the first branch below that matches. Under filter modes NoFilter and Add every candidate
        /// passes; in any other mode the class must have an attribute filter that lists the
        /// attribute.
        /// </summary>
        public SerializationAttributeHelper(SPSReaderAttributeCollection attributes, ClassInfo classInfo, ObjectFilter filter, XmlDocument document, TimeZoneInfo timeZoneInfo)
        {
            _classInfo = classInfo;
            _filter = filter;
            _xmlDocument = document;
            _timeZoneInfo = timeZoneInfo;

            // Copy additional columns
            _additionalColumns = new Dictionary<string, List<string>>(_filter.AdditionalColumns);

            foreach (SPSReaderAttribute attribute in attributes)
            {
                // Plain, non-internal values that pass the filter.
                if (attribute.RelationRole == AttributeRelationRole.NoRelation
                    && !attribute.IsInternal
                    && (_filter.FilterMode == Mode.NoFilter || _filter.FilterMode == Mode.Add || ((_filter.AttributeFilterSet(classInfo.Name) && _filter.IsAttribute(classInfo.Name, attribute.Name)))))
                {
                    _normalAttributes.Add(attribute);
                }
                else if (attribute.Name == "ID")
                {
                    // The ID is always kept, even when it is filtered out or internal, because
                    // LoadClass finds rows by the ID element when reading back.
                    _normalAttributes.Add(attribute);
                }
                else if (attribute.AttributeValueType == AttributeType.CurrencyCode && (_filter.FilterMode == Mode.NoFilter || _filter.FilterMode == Mode.Add || ((_filter.AttributeFilterSet(classInfo.Name) && _filter.IsAttribute(classInfo.Name, attribute.Name.Remove(attribute.Name.Length - 4))))))
                {
                    // Currency code columns are filtered by the name of their amount, found by
                    // cutting the last four characters. So Price__CC is checked as Price, which
                    // matches the __CC suffix that WriteAttributes reads.
                    _normalAttributes.Add(attribute);
                }
                else if (attribute.RelationRole != AttributeRelationRole.NoRelation 
                    && attribute.PickupAttributeName != null 
                    && (_filter.FilterMode == Mode.NoFilter || _filter.FilterMode == Mode.Add || (_filter.AttributeFilterSet(classInfo.Name) && _filter.IsAttribute(classInfo.Name, attribute.Name))))
                {
                    // Relations shown through a pickup table are written as plain values with a
                    // display text, not as references.
                    _normalAttributes.Add(attribute);
                }
                else
                {
                    try
                    {
                        // A relation without a pickup becomes a reference only when the
                        // related-attribute filter names it. UsedInType attributes and targets
                        // whose class name starts with ST- are left out entirely, and a
                        // NoNullAllowedException raised while checking just skips the attribute.
                        if (attribute.RelationRole != AttributeRelationRole.NoRelation &&
                            attribute.PickupAttribute == PickupAttribute.NoPickup)
                        {
                            // Subtype relation? Skip it!
                            if (!attribute.Name.StartsWith("UsedInType") && !attribute.ReferencedClassName.StartsWith("ST-"))
                                if (_filter.RelatedAttributeFilterSet(classInfo.Name) &&
                                    _filter.IsRelatedAttribute(classInfo.Name, attribute.Name))
                                    _relatedAttributes.Add(attribute);
                        }
                    }
                    catch (NoNullAllowedException)
                    {
                        // In some cases the Relations not always exist, so ignore the NoNullException
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the additional columns to export.
        /// </summary>
        /// <param name="data"><see cref="DataRow"/> with the columns</param>
        /// <param name="node"><see cref="XmlElement"/> to write the attributes to.</param>
        public void WriteAdditionalColumns(XmlElement node, DataRow data)
        {
            // On the first call for a class whose column list the filter did not supply, the list
            // is built from this row's table. It holds every column that is not in the class
            // schema and has no Expression- or Base- prefix. Later calls for the class reuse the
            // cached list without looking at the table again.
            if (!_additionalColumns.ContainsKey(_classInfo.Name))
            {
                List<string> columns = new List<string>();
                SPSReaderAttributeCollection attributes = SPSDataEngineSchemaReader.ClassAttributeCollection(_classInfo.ID);

                // Search additional columns
                foreach (DataColumn dataColumn in data.Table.Columns)
                {
                    if (!dataColumn.ColumnName.StartsWith("Expression-") && !attributes.Contains(dataColumn.ColumnName) && !dataColumn.ColumnName.StartsWith("Base-"))
                        columns.Add(dataColumn.ColumnName);
                }
                _additionalColumns.Add(_classInfo.Name, columns);
            }

            // Write the columns as xml
            foreach (string columnName in _additionalColumns[_classInfo.Name])
            {
                // Null, DBNull and empty values produce no element at all, unlike WriteAttributes,
                // which still writes an empty element.
                if ((data[columnName] is DBNull || data[columnName] == null) || data[columnName].ToString() == "")
                {
                    // dbnull or emptyRow
                }
                else
                {
                    XmlElement element = _xmlDocument.CreateElement(columnName);

                    XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                    xmlTypeAttribute.Value = "additionalColumn";

                    // Decimals also get an invariant copy and their type name. With a German
                    // current culture, 1234.5 appears as 1234,5 in the text but as 1234.5 in
                    // valueInvariant, and systemType holds System.Decimal.
                    if (data[columnName].GetType().ToString() == "System.Decimal")
                    {
                        XmlAttribute xmlTypeInvariantAttribute = _xmlDocument.CreateAttribute("valueInvariant");
                        bool invariantException = false;
                        if ((data[columnName] is DBNull) || data[columnName] == null || string.IsNullOrEmpty(data[columnName].ToString()))
                        {
                            invariantException = true;
                        }
                        if (!invariantException)
                            xmlTypeInvariantAttribute.Value = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", data[columnName]);
                        element.Attributes.Append(xmlTypeInvariantAttribute);
                        XmlAttribute xmlDecimalTypeFlag = _xmlDocument.CreateAttribute("systemType");
                        xmlDecimalTypeFlag.Value = data[columnName].GetType().ToString();
                        element.Attributes.Append(xmlDecimalTypeFlag);
                    }

                    // The element text always uses the current culture's formatting.
                    element.InnerText = data[columnName].ToString();

                    element.Attributes.Append(xmlTypeAttribute);
                    node.AppendChild(element);
                }
            }
        }

        /// <summary>
        /// Serializes the relations of the data object.
        /// </summary>
        /// <param name="node"><see cref="XmlElement"/> to write the attributes to.</param>
        /// <param name="dataRelObject">Containing the relations to serialize</param>
        /// <param name="data"><see cref="DataRow"/> with the attributes.</param>
        public void WriteRelations(XmlElement node, DataRow data, SPSDataRelationBase dataRelObject)
        {
            // A related attribute becomes an element only when the row's ID has references. The
            // two shapes written here are read back by the relatedAttribute and relatedList
            // branches of SerializationStrategy.LoadAttribute.
            foreach (SPSReaderAttribute relatedAttribute in _relatedAttributes)
            {
                // The ID is parsed from its text form, so the ID column must hold a Guid or its
                // string.
                Guid parentID = new Guid(data["ID"].ToString());
                System.Collections.ArrayList references = dataRelObject.Related[_classInfo.Name, relatedAttribute.Name].GetRef(parentID);

                // If there is no reference, continue.
                if (references.Count == 0)
                {
                    // Nothing to serialize, but it's important to not set the attribute to
                    // null, when this attribute is deserialized, in opposite to that attribute
                    // which where just set to null
                    continue;
                }

                // Single reference?
                if (relatedAttribute.AttributeValueType == AttributeType.GuidType)
                {
                    // A Guid-typed attribute is a single reference: one element named after the
                    // attribute carries the target id in its ID attribute.
                    XmlElement relatedAttributeNode = _xmlDocument.CreateElement(relatedAttribute.Name);

                    XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                    xmlTypeAttribute.Value = "relatedAttribute";
                    relatedAttributeNode.Attributes.Append(xmlTypeAttribute);

                    // Add the targetObject as attribute with the id
                    foreach (Guid guid in references)
                    {
                        XmlAttribute xmlValueAttribute = _xmlDocument.CreateAttribute("ID");
                        xmlValueAttribute.Value = guid.ToString();
                        relatedAttributeNode.Attributes.Append(xmlValueAttribute);
                    }

                    node.AppendChild(relatedAttributeNode);
                }
                else
                {
                    // Any other type is written as a list: a wrapper element named Name-List
                    // holding one relatedAttribute child with an ID per reference. For example,
                    // two references give an Orders-List element with two Orders children.
                    XmlElement relatedListNode = _xmlDocument.CreateElement(relatedAttribute.Name + "-List");

                    XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                    xmlTypeAttribute.Value = "relatedList";
                    relatedListNode.Attributes.Append(xmlTypeAttribute);

                    SPSFragment fragment = new SPSFragment();

                    // Add all related objects as sub nodes but with in the list node.
                    foreach (Guid guid in references)
                    {
                        XmlElement relatedAttributeNode = _xmlDocument.CreateElement(relatedAttribute.Name);

                        xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                        xmlTypeAttribute.Value = "relatedAttribute";
                        relatedAttributeNode.Attributes.Append(xmlTypeAttribute);

                        XmlAttribute xmlValueAttribute = _xmlDocument.CreateAttribute("ID");
                        xmlValueAttribute.Value = guid.ToString();
                        relatedAttributeNode.Attributes.Append(xmlValueAttribute);


                        relatedListNode.AppendChild(relatedAttributeNode);
                    }

                    node.AppendChild(relatedListNode);
                }
            }
        }

        /// <summary>
        /// Serializes the attributes of the data object.
        /// </summary>
        /// <param name="node"><see cref="XmlElement"/> to write the attributes to.</param>
        /// <param name="data"><see cref="DataRow"/> with the attributes.</param>
        public void WriteAttributes(XmlElement node, DataRow data)
        {
            // Set for each attribute when its value is null, DBNull or empty text. Such attributes
            // still get their element, just without text or with empty attribute values.
            bool invariantException = false;
            foreach (SPSReaderAttribute spsAttribute in _normalAttributes)
            {
                XmlElement propertyNode = _xmlDocument.CreateElement(spsAttribute.Name);
                if ((data[spsAttribute.Name] is DBNull) || data[spsAttribute.Name] == null || string.IsNullOrEmpty(data[spsAttribute.Name].ToString()))
                {
                    invariantException = true;
                }
                else
                {
                    invariantException = false;
                }

                // Normal property
                if (spsAttribute.PickupAttributeName == null)
                {

                    // Numbers use invariant formatting, so 3.5 is always written as 3.5, never as
                    // 3,5.
                    if (spsAttribute.AttributeValueType == AttributeType.FloatType
                        || spsAttribute.AttributeValueType == AttributeType.IntType
                        || spsAttribute.AttributeValueType == AttributeType.LongType)
                    {
                        if (!invariantException) propertyNode.InnerText = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", data[spsAttribute.Name]);
                    }
                    else if (spsAttribute.AttributeValueType == AttributeType.DateType)
                    {
                        // The dateInvariant attribute holds the date in the InvariantString
                        // pattern; the element text is only for display, in the current culture.
                        XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("dateInvariant");
                        if (!invariantException)
                        {
                            if (data[spsAttribute.Name] is DateTime)
                            {
                                DateTime dateVal = (DateTime)data[spsAttribute.Name];
                                dateVal = DateTime.SpecifyKind(dateVal, DateTimeKind.Unspecified);
                                // The stored value is treated as UTC and shifted into the
                                // serialization zone unless that zone is UTC. For a zone one hour
                                // ahead, 12:00 becomes 13:00. LoadAttribute applies the reverse
                                // shift.
                                if (_timeZoneInfo != TimeZoneInfo.Utc)
                                {
                                    dateVal = TimeZoneInfo.ConvertTimeFromUtc(dateVal, _timeZoneInfo);
                                }
                                xmlTypeAttribute.Value = dateVal.ToString(InvariantString, CultureInfo.InvariantCulture);
                                propertyNode.InnerText = dateVal.ToString();
                            }
                            else
                            {
                                // A value that is not a DateTime gets an empty dateInvariant and
                                // no text.
                                xmlTypeAttribute.Value = string.Empty;
                            }
                        }
                        else
                        {
                            xmlTypeAttribute.Value = string.Empty;
                        }
                        propertyNode.Attributes.Append(xmlTypeAttribute);
                    }
                    else if (spsAttribute.AttributeValueType == AttributeType.BoolType)
                    {
                        // Booleans carry type bool and their text form, True or False.
                        XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                        xmlTypeAttribute.Value = "bool";

                        if (!invariantException)
                        {
                            propertyNode.InnerText = data[spsAttribute.Name].ToString();
                        }

                        propertyNode.Attributes.Append(xmlTypeAttribute);
                    }
                    else if (spsAttribute.AttributeValueType == AttributeType.Currency)
                    {
                        // Currency amounts are written invariantly, with the code from the
                        // companion Name__CC column in the code attribute. The code is written
                        // even when the amount is empty.
                        XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                        xmlTypeAttribute.Value = "currency";
                        if (!invariantException)
                            propertyNode.InnerText = string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}",
                                                                   data[spsAttribute.Name]);
                        propertyNode.Attributes.Append(xmlTypeAttribute);

                        XmlAttribute currencyCodeAttribute = _xmlDocument.CreateAttribute("code");
                        currencyCodeAttribute.Value = data[spsAttribute.Name + "__CC"].ToString();
                        propertyNode.Attributes.Append(currencyCodeAttribute);
                    }
                    else
                    {
                        // Every other type, strings included, is written with ToString.
                        if (!invariantException)
                        {
                            propertyNode.InnerText = data[spsAttribute.Name].ToString();
                        }
                    }
                }

                // Property is pickupAttribute, extra serialization rules
                else
                {
                    // Pickup attributes keep the raw key in the value attribute, which
                    // LoadAttribute reads back as an integer, and put a display text in the
                    // element.
                    DataTable dataTable = spsAttribute.PickupTable;
                    int i = 0;
                    bool dataFound = false;
                    string inner = data[spsAttribute.Name].ToString();
                    string innerInvariant = inner;
                    XmlAttribute xmlTypeAttribute = _xmlDocument.CreateAttribute("type");
                    XmlAttribute xmlValueAttribute = _xmlDocument.CreateAttribute("value");
                    xmlTypeAttribute.Value = "pickupAttribute";

                    if (!invariantException)
                    {
                        // Linear search for the first pickup row whose key column equals the value
                        // as text. When a match is found, i ends one past it, so i - 1 is the
                        // matching row.
                        while (i < dataTable.Rows.Count && !dataFound)
                        {
                            if (dataTable.Rows[i][spsAttribute.PickupAttributeName].ToString() == data[spsAttribute.Name].ToString())
                            {
                                dataFound = true;
                            }
                            i++;
                        }


                        if (dataFound)
                        {
                            // The referenced class's DisplayExpression metadata names the column
                            // to show. For key 3 matching a row whose display column holds Red,
                            // the result is value 3 with text Red. Without a match or a display
                            // column, the text and the value are both the raw key.
                            string displaySubString = SPSDataEngineSchemaReader.ClassGetMetaInfo(spsAttribute.ReferencedClassID, "DisplayExpression");
                            if (displaySubString != null && displaySubString != "")
                            {
                                inner = dataTable.Rows[i - 1][displaySubString].ToString();
                            }
                        }
                        xmlValueAttribute.Value = innerInvariant;
                        propertyNode.InnerText = inner;
                    }
                    else
                    {
                        // An empty value gets an empty value attribute and no text.
                        xmlValueAttribute.Value = string.Empty;
                    }

                    propertyNode.Attributes.Append(xmlTypeAttribute);
                    propertyNode.Attributes.Append(xmlValueAttribute);
                }

                node.AppendChild(propertyNode);
            }
        }
    }
}
