/*
 * Turns a SchemaDataSet of schema tables into the object model held by a SchemaManager.
 * InitFromData keeps the data set and looks up three tables by name, and it must be called before
 * ReadSchemaData, which reads them. ReadSchemaData first converts each named table into a list of
 * items through GetItemList and the SchemaClassDataSetFactory. It then links them in a fixed
 * order: classes, attributes, relations, indexes, connectors, data tables, data attributes, object
 * types, meta info, culture values, table rules, type-to-class relations, groups, tree structures
 * and version. Steps resolve ids against collections filled by earlier steps, so reordering them
 * can leave references unresolved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
    internal class SchemaFactory
    {
        /// <summary>
        /// Set by InitFromData. The by-name lookup on DataTableCollection yields null for a missing
        /// table, which is why the group, tree structure and version tables are null-checked before
        /// use.
        /// </summary>
        private DataTable _tableObjectGroup;
        private DataTable _tableVersion;
        private DataTable _tableObjectTreeStructure;
        private SchemaDataSet _schemaDataSet;

        internal void InitFromData(SchemaDataSet schemaDataSet)
        {
            _schemaDataSet = schemaDataSet;
            _tableVersion = schemaDataSet.Tables["SchemaVersion"];
            _tableObjectTreeStructure = schemaDataSet.Tables["BasicSchemaObjectTreeStructure"];
            _tableObjectGroup = schemaDataSet.Tables["SchemaObjectGroup"];
            _tableObjectTreeStructure = schemaDataSet.Tables["BasicSchemaObjectTreeStructure"];
        }

        /// <summary>
        /// Calls ResetSchema before adding anything, so everything below goes into a freshly reset
        /// manager.
        /// </summary>
        internal void ReadSchemaData(SchemaManager schemaManager)
        {
            schemaManager.ResetSchema();
            SchemaClassDataSetFactory factory = new SchemaClassDataSetFactory(schemaManager);

            // All tables are converted to lists up front; a table missing from the data set gives
            // an empty list, so its linking step does nothing.
            List<SchemaMetaInfo> listOfMetaInfo = GetItemList("Schema-MetaInfo", factory.CreateMetaInfo);
            List<CultureValue> listOfObjectClassCultureInfo = GetItemList("BasicSchemaObjectClass-CI", factory.CreateCultureValue);
            List<CultureValue> listOfObjectAttributeCultureInfo = GetItemList("BasicSchemaAttributeClass-CI", factory.CreateCultureValue);
            List<CultureValue> listOfObjectRelationCultureInfo = GetItemList("BasicSchemaObjectRelation-CI", factory.CreateCultureValue);
            List<CultureValue> listOfObjectTypeCultureInfo = GetItemList("BasicSchemaObjectType-CI", factory.CreateCultureValue);
            List<ObjectClass> listOfClasses = GetItemList("BasicSchemaObjectClass", factory.CreateObjectClass);
            List<ObjectAttribute> listOfAttributes = GetItemList("BasicSchemaAttributeClass", factory.CreateObjectAttribute);
            List<SchemaDataIndex> listOfIndices = GetItemList("BasicSchemaDataIndex", factory.CreateSchemaDataIndex);
            List<ObjectRelation> listOfRelations = GetItemList("BasicSchemaObjectRelation", factory.CreateObjectRelation);
            List<(Guid IndexId, Guid AttributeId, int Index)> listOfIndexKeys = GetItemList("BasicSchemaRelation-BasicSchemaAttributeClass2BasicSchemaDataIndex", factory.CreateClassIndexKeys);
            List<(Guid IndexId, Guid AttributeId)> listOfIndexIncludes = GetItemList("SchemaRelation-SchemaObjectAttribute2SchemaDataIndex", factory.CreateIndexIncludes);
            List<SchemaDataConnector> listOfConnectors = GetItemList("BasicSchemaDataConnector", factory.CreateDataConnector);
            List<SchemaDataTable> listOfDataTables = GetItemList("BasicSchemaDataTable", factory.CreateDataTable);
            List<SchemaDataAttribute> listOfDataAttributes = GetItemList("BasicSchemaDataAttribute", factory.CreateDataAttribute);
            List<SchemaDataTableRule> listOfDataTableRules = GetItemList("SchemaDataTableRule", factory.CreateDataTableRule);
            List<ObjectType> listOfSchemaObjectTypes = GetItemList("BasicSchemaObjectType", factory.CreateObjectType);
            List<ObjectTypeToClass> listOfObjectTypeToClass = GetItemList("BasicSchemaObjectTypeToClass", factory.CreateObjectTypeToClass);

            // Classes are registered and marked fully loaded first, because later steps look
            // classes up through GetClass, ContainsClass or ObjectClasses.
            listOfClasses.ForEach(schemaManager.AddClass);
            listOfClasses.ForEach(c => c.IsFullyLoaded = true);
            listOfClasses
                .Where(c => c.ClassType == ObjectClassType.PickupValueClass)
                .ToList().ForEach(schemaManager.PickupObjectClasses.Add);
            // Each query result class is attached to the class it references. References to
            // classes that are not loaded are skipped, and the Contains check keeps a class from
            // being listed twice.
            foreach (ObjectClass objClass in listOfClasses
                .Where(c => c.ClassType == ObjectClassType.QueryResultClass &&
                            schemaManager.ContainsClass(c.ReferenceClassID)))
            {
                ObjectClass classReferenced = schemaManager.GetClass(objClass.ReferenceClassID);
                if (!classReferenced.ResultSetClasses.Contains(objClass.ID))
                {
                    classReferenced.ResultSetClasses.Add(objClass);
                }
            }
            // Gives each language class a back reference to its owner; if several classes name the
            // same language class, the last one in list order wins.
            foreach (ObjectClass classWithLanguage in listOfClasses
                .Where(c => c.LanguageClassID != Guid.Empty
                    && schemaManager.ContainsClass(c.LanguageClassID)))
            {
                ObjectClass languageClass = schemaManager.GetClass(classWithLanguage.LanguageClassID);
                languageClass.OwnerOfLanguageClass = classWithLanguage;
            }
            // All attributes are added before the linking pass so that IDForVirtualRelationId can
            // resolve to an attribute that appears later in the list.
            listOfAttributes.ForEach(schemaManager.ObjectAttributes.Add);
            listOfAttributes.ForEach(a =>
            {
                ObjectClass cc = schemaManager.GetClass(a.BelongsToSchemaObjectClassId);
                cc.AttributeTable.Add(a);
                a.BelongsToSchemaObjectClass = cc;
                if (a.IDForVirtualRelationId != Guid.Empty)
                {
                    a.IDForVirtualRelation = schemaManager.ObjectAttributes[a.IDForVirtualRelationId];
                }
            });
            // SetRelationAttributes runs only after every relation is registered and all
            // attributes are bound to their classes.
            listOfRelations.ForEach(schemaManager.ObjectRelations.Add);
            listOfRelations.ForEach(factory.SetRelationAttributes);
            listOfRelations.ForEach(r => r.IsFullyLoaded = true);
            listOfIndices.ForEach(schemaManager.DataIndexTable.Add);
            // Places each key attribute at its position in the index. A position already taken is
            // replaced by the current count: with keys at 0 and 1, a second key for position 1
            // goes to 2. Keys naming an unknown index or attribute are skipped, and the attribute
            // gets its back reference to the index only once.
            listOfIndexKeys.ForEach(k =>
            {
                (Guid indexId, Guid attributeId, int index) = k;
                if (!schemaManager.DataIndexTable.Contains(indexId) || !schemaManager.ObjectAttributes.Contains(attributeId))
                {
                    return;
                }
                SchemaDataIndex iii = schemaManager.DataIndexTable[indexId];
                if (iii.ObjectAttributes.ContainsKey(index))
                {
                    index = iii.ObjectAttributes.Count;
                }
                iii.ObjectAttributes.Add(index, schemaManager.ObjectAttributes[attributeId]);
                if (!schemaManager.ObjectAttributes[attributeId].BelongsToIndex.Contains(indexId))
                {
                    schemaManager.ObjectAttributes[attributeId].BelongsToIndex.Add(iii);
                }
            });
            // Included attributes carry no position and are simply appended to the index's
            // Attributes; unknown ids are skipped.
            listOfIndexIncludes.ForEach(k =>
            {
                (Guid indexId, Guid attributeId) = k;
                if (!schemaManager.DataIndexTable.Contains(indexId) || !schemaManager.ObjectAttributes.Contains(attributeId))
                {
                    return;
                }
                SchemaDataIndex index = schemaManager.DataIndexTable[indexId];
                index.Attributes.Add(schemaManager.ObjectAttributes[attributeId]);
            });
            // A connector with no creator, or named DataConnector or SchemaConnector, is replaced
            // by the manager's default connector, which takes over its compatibility level. The
            // Contains check keeps the default from being added twice, so with two such rows only
            // the last level remains.
            listOfConnectors.ForEach(newConnector =>
            {
                if (!(newConnector.GetConnectorCreator() != null && newConnector.Name != "DataConnector") || newConnector.Name == "SchemaConnector")
                {
                    schemaManager.DefaultDataConnector.CompatibilityLevel = newConnector.CompatibilityLevel;
                    newConnector = schemaManager.DefaultDataConnector;
                }
                if (!schemaManager.DataConnectorTable.Contains(newConnector))
                {
                    schemaManager.DataConnectorTable.Add(newConnector);
                }
            });
            // Every data table is registered, but it is linked to its connector and given StoredIn
            // only when a connector with its StoredInId is present.
            listOfDataTables.ForEach(newTable =>
            {
                if (schemaManager.DataConnectorTable.Contains(newTable.StoredInId))
                {
                    schemaManager.DataConnectorTable[newTable.StoredInId].DataTables.Add(newTable);
                    newTable.StoredIn = schemaManager.DataConnectorTable[newTable.StoredInId];
                }
                schemaManager.DataTableTable.Add(newTable);
            });
            // A data attribute is linked only when both ids are set and both the object attribute
            // and the data table exist. It is then tied to both in each direction and added to the
            // table.
            listOfDataAttributes.ForEach(dataAttribute =>
            {
                if (dataAttribute.StoresSchemaObjectAttributeId == null || dataAttribute.StoredInSchemaDataTableId == null)
                {
                    return;
                }
                Guid AttributeId = (Guid)dataAttribute.StoresSchemaObjectAttributeId;
                Guid tableId = (Guid)dataAttribute.StoredInSchemaDataTableId;
                if (!schemaManager.ObjectAttributes.Contains(AttributeId))
                {
                    return;
                }
                if (!schemaManager.DataTableTable.Contains(tableId))
                {
                    return;
                }
                schemaManager.ObjectAttributes[AttributeId].StoredInSchemaDataAttribute = dataAttribute;
                dataAttribute.StoresSchemaObjectAttribute = schemaManager.ObjectAttributes[AttributeId];
                dataAttribute.StoredInSchemaDataTable = schemaManager.DataTableTable[tableId];
                schemaManager.DataTableTable[tableId].AddDataAttribute(dataAttribute);
            });
            // Object types whose class is not loaded are dropped, not registered. The
            // BasicInternal flag is kept in step both ways: such a type turns its class into a
            // BasicSchemaTypeClass, and a type of such a class becomes BasicInternal.
            listOfSchemaObjectTypes.ForEach(newObjectType =>
            {
                if (!schemaManager.ObjectClasses.TryGetValue(newObjectType.SchemaObjectClassId, out ObjectClass objClass)) return;
                newObjectType.SchemaObjectClass = objClass;
                newObjectType.IsFullyLoaded = true;
                if (newObjectType.IsSchemaObject == InternalType.BasicInternal)
                {
                    newObjectType.SchemaObjectClass.ClassType = ObjectClassType.BasicSchemaTypeClass;
                }
                if (newObjectType.SchemaObjectClass.ClassType == ObjectClassType.BasicSchemaTypeClass)
                {
                    newObjectType.IsSchemaObject = InternalType.BasicInternal;
                }
                // The auto-number attribute is resolved only if it is known, and is then flagged
                // for auto numbering.
                if (newObjectType.AutoNumberAttributeId != null && schemaManager.ObjectAttributes.Contains(newObjectType.AutoNumberAttributeId))
                {
                    newObjectType.AutoNumberAttribute = schemaManager.ObjectAttributes[newObjectType.AutoNumberAttributeId];
                    newObjectType.AutoNumberAttribute.AutoNumbering = true;
                }
                schemaManager.ObjectTypes.Add(newObjectType);
            });
            listOfMetaInfo.ForEach(m =>
            {
                // Finds the item the meta info belongs to by its kind. An unknown kind gives null
                // and the entry is skipped; otherwise the entry is added under its Name and linked
                // back.
                BasicSchemaPublicClass? schemaClass = m.BelongsToItem switch
                {
                    SchemaMetaInfo.BelongsTo.Class => schemaManager.GetClass(m.BelongsToId),
                    SchemaMetaInfo.BelongsTo.Attribute => schemaManager.ObjectAttributes[m.BelongsToId],
                    SchemaMetaInfo.BelongsTo.Relation => schemaManager.ObjectRelations[m.BelongsToId],
                    SchemaMetaInfo.BelongsTo.Type => schemaManager.ObjectTypes[m.BelongsToId],
                    _ => null
                };
                if (schemaClass == null)
                {
                    return;
                }
                schemaClass.MetaInfo.Add(m.Name, m);
                m.UsedInSchemaClass = schemaClass;
            });
            // Culture values come after classes, attributes, relations and types are all
            // registered, since each lookup needs its target in place.
            AddCultureInfo(listOfObjectClassCultureInfo, schemaManager.GetClass);
            AddCultureInfo(listOfObjectAttributeCultureInfo, schemaManager.ObjectAttributes.FromId);
            AddCultureInfo(listOfObjectRelationCultureInfo, schemaManager.ObjectRelations.FromId);
            AddCultureInfo(listOfObjectTypeCultureInfo, schemaManager.ObjectTypes.FromId);
            // First pass over table rules, run after data attributes are bound to tables so
            // GetDataAttribute can find them. TryAdd keeps the first rule for a repeated ID, and
            // the attribute link is set only if the table has that attribute.
            listOfDataTableRules.ForEach(newRule =>
            {
                if (newRule.BelongsToDataTableId == null || !schemaManager.DataTableTable.Contains((Guid)newRule.BelongsToDataTableId))
                {
                    return;
                }
                var table = schemaManager.DataTableTable[(Guid)newRule.BelongsToDataTableId];
                table.DataTableRules.TryAdd(newRule.ID, newRule);
                newRule.BelongsToDataTable = table;
                if (newRule.BelongsToDataAttributeId == null || table.GetDataAttribute((Guid)newRule.BelongsToDataAttributeId) == null)
                {
                    return;
                }
                newRule.BelongsToDataAttribute = table.GetDataAttribute((Guid)newRule.BelongsToDataAttributeId);
                newRule.BelongsToDataAttribute.DataTableRules.TryAdd(newRule.ID, newRule);
            });
            // Second pass, which depends on the first: for a rule tied to an object type with an
            // auto-number attribute, the rule with the same ID registered on the first table of
            // that attribute's class gets UsedInObjectType.
            listOfDataTableRules
                .ForEach(r =>
                {
                    ObjectType t;
                    if (r.BelongsToObjectTypeId == null || !schemaManager.ObjectTypes.TryGetValue(r.BelongsToObjectTypeId.Value, out t) || t.AutoNumberAttribute == null)
                    {
                        return;
                    }
                    ObjectClass c = t.AutoNumberAttribute.BelongsToSchemaObjectClass;
                    SchemaDataTableRule rule;
                    if (!c.FirstTable.DataTableRules.TryGetValue(r.ID, out rule))
                    {
                        return;
                    }
                    rule.UsedInObjectType = t;
                });
            // The class link is set whenever the class exists, even when the rest is skipped. The
            // relation is added to its containing type only if that type and the related class are
            // both loaded.
            listOfObjectTypeToClass
                .ForEach(t =>
                {
                    if (schemaManager.ObjectClasses.TryGetValue(t.SchemaObjectClassId, out ObjectClass schemaObjectClass))
                    {
                        t.SchemaObjectClass = schemaObjectClass;
                    }
                    if (!schemaManager.ObjectTypes.TryGetValue(t.ContainingTypeId, out ObjectType contaningType) ||
                        !schemaManager.ObjectClasses.TryGetValue(t.RelatedClassId, out ObjectClass relatedClass))
                    {
                        return;
                    }
                    t.RelatedClass = relatedClass;
                    contaningType.AddObjectTypeToClassRelation(t);
                    contaningType.SetRelationAttributes(t.RelatedClass);
                    t.ContainingType = contaningType;
                });
            // Groups and tree structures are built straight from rows of the tables cached by
            // InitFromData, not through GetItemList.
            if (_tableObjectGroup != null)
            {
                foreach (DataRow dataRow in _tableObjectGroup.Rows)
                {
                    ObjectGroup objectGroup = factory.CreateObjectGroup(dataRow);
                    schemaManager.ObjectGroups.Add(objectGroup);
                }
            }
            if (_tableObjectTreeStructure != null)
            {
                foreach (DataRow dataRow in _tableObjectTreeStructure.Rows)
                {
                    var objectTreeStructure = factory.CreateObjectTreeStructure(dataRow);

                    schemaManager.ObjectTreeStructures.Add(objectTreeStructure);
                }
            }
            // Version numbers come from the first row only. HideMode is optional: without the
            // column it is false, and otherwise it is true only for the value 1.
            if (_tableVersion?.Rows.Count > 0)
            {
                schemaManager.VersionMain = (int)_tableVersion.Rows[0]["Main"];
                schemaManager.VersionMinor = (int)_tableVersion.Rows[0]["Minor"];
                schemaManager.CustomVersionDate = (DateTime)_tableVersion.Rows[0]["CustomVersionDate"];
                schemaManager.HideMode = _tableVersion.Columns.Contains("HideMode") && (int)_tableVersion.Rows[0]["HideMode"] == 1;
            }
        }

        /// <summary>
        /// Null culture values are skipped; the rest are added under their Lcid to the item found
        /// by getItem and linked back to it.
        /// </summary>
        private static void AddCultureInfo(List<CultureValue> cultureInfoClasses, Func<Guid, BasicSchemaPublicClass> getItem)
        {
            cultureInfoClasses.ForEach(c =>
            {
                if (c.IsNull)
                {
                    return;
                }
                var refClass = getItem.Invoke(c.UsedInSchemaClassId);
                refClass.AddCultureValue(c.Lcid, c);
                c.UsedInSchemaClass = refClass;
            });
        }

        /// <summary>
        /// Builds a name array indexed by column ordinal so that creator gets each row's ItemArray
        /// with names in matching order; for example, the value at ItemArray[2] belongs to
        /// columnNames[2]. A missing table gives an empty list.
        /// </summary>
        private List<T> GetItemList<T>(string className, Func<object[], string[], T> creator)
        {
            if (_schemaDataSet.Tables.Contains(className))
            {
                DataTable data = _schemaDataSet.Tables[className];
                string[] columnNames = new string[data.Columns.Count];
                foreach (DataColumn c in data.Columns)
                    columnNames[c.Ordinal] = c.ColumnName;
                List<T> result = new(data.Rows.Count);
                result.AddRange(data.Rows.Cast<DataRow>().Select(row => creator(row.ItemArray, columnNames)));
                return result;
            }
            return new();
        }
    }
}
