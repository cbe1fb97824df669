using talnerex.SPS.Contracts;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;
using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
    /// <summary>
    /// Der <b>SchemaBuilderDataIndex</b> hält Methoden bereit, um in einer Schemadefinition Indextabellen zu verwalten.<br></br>
    /// Fehler werden mit Exceptions gemeldet.
    /// </summary>
    /// <seealso cref="SchemaBuilderPublicSchemaClass"/>
    internal class SchemaBuilderDataIndex : SchemaBuilderPublicSchemaClass
    {
        internal SchemaBuilderDataIndex(SchemaManager schemaManager, SPSTransaction spsTransaction, SchemaBuilder schemaBuilder)
            : base(schemaManager, spsTransaction, schemaBuilder)
        { }

        internal SchemaBuilderDataIndex(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        { }

        #region SPSIndex
        /// <summary>
        /// All key and include attributes are validated before anything changes, so a rejected
        /// index leaves the schema untouched. The name check is skipped when ignoreName is true.
        /// </summary>
        internal void AddSPSIndex(SPSIndex newSPSIndex, bool ignoreName = false)
        {
            if (!ignoreName)
                if (_schemaManager.DataIndexTable.FromName(newSPSIndex.Name) != null)
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "IndexWithNameExists", newSPSIndex.Name);

            List<Guid> allAttrIds = new List<Guid>();
            List<ObjectAttribute> objectAttributes = new List<ObjectAttribute>();
            List<ObjectAttribute> includeObjectAttributes = new List<ObjectAttribute>();
            ObjectClass objClass = null;
            List<Guid> includeAttrIds;
            // Key attributes keep their order. The first one fixes the class that every later
            // attribute must share, compared by reference.
            for (int i = 0; i < newSPSIndex.Attributes.GetLength(0); i++)
            {
                SPSAttribute spsAttribute = newSPSIndex.Attributes[i];
                if (spsAttribute.SchemaObjectAttribute == null)
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "AttributeNotExistsOrNoClass");

                objectAttributes.Add(spsAttribute.SchemaObjectAttribute);

                if (objClass == null)
                    objClass = spsAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass;
                else if (!ReferenceEquals(objClass, spsAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass))
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "AttributesInOneClass");

                // Duplicates are detected by attribute ID, not by schema attribute instance.
                if (allAttrIds.Contains(spsAttribute.ID))
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "DoubleAttributes");

                allAttrIds.Add(spsAttribute.ID);
            }

            includeAttrIds = new List<Guid>();
            foreach (SPSAttribute spsAttribute in newSPSIndex.IncludeAttributes)
            {
                if (spsAttribute.SchemaObjectAttribute == null)
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "AttributeNotExistsOrNoClass");

                includeObjectAttributes.Add(spsAttribute.SchemaObjectAttribute);
                // Include attributes must belong to the class set by the key attributes.
                if (!ReferenceEquals(objClass, spsAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass))
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "AttributesInOneClass");

                // An attribute may be a key column or an include column, never both.
                if (allAttrIds.Contains(spsAttribute.ID))
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "AttributeInKeyAndInclude");

                if (includeAttrIds.Contains(spsAttribute.ID))
                    throw new SPSSchemaBuilderException(typeof(SchemaBuilderDataIndex), "DoubleAttributesInInclude");

                includeAttrIds.Add(spsAttribute.ID);
            }

            SchemaDataIndex newIndex = AddIndex(newSPSIndex.ID, newSPSIndex.Name, newSPSIndex.IsInternalSchema, newSPSIndex.IndexType, objClass, objectAttributes, includeObjectAttributes);
            // Binds the caller's index object to the new definition and to this manager and
            // builder.
            newSPSIndex.DataIndex = newIndex;
            newSPSIndex.Manager = _schemaManager;
            newSPSIndex.Builder = _schemaBuilder;
        }

        /// <summary>
        /// Creates a new data index and adds it to the schema.
        /// </summary>
        /// <param name="id">Id of the new data index</param>
        /// <param name="name">Name of the new data index</param>
        /// <param name="isInternalSchema">Controls if the new data index belongs to an internal schema.</param>
        /// <param name="indexType">Type of the new data index</param>
        /// <param name="attributeClass">Reference to the data type, in which the attributes in the new index are stored.</param>
        /// <param name="indexAttributes">List of the attributes that belong to the index.<br></br>
        /// You need to provide the attributes in the right sequence.</param>
        /// <param name="includeAttributes">List of attributes that data index has for performance or other reasons.<br></br>
        /// These attributes cannot be searched for. They are provided as facts by the schema (not as queries). This is like SQL Server with included columns.</param>
        /// <returns>The new data index.</returns>
        public SchemaDataIndex AddIndex(Guid id, string name, bool isInternalSchema, AttributeIndexType indexType, ObjectClass attributeClass, List<ObjectAttribute> indexAttributes, List<ObjectAttribute> includeAttributes)
        {
            SchemaDataIndex newIndex = SchemaDataIndex.CreateNewDataIndex(id, name, isInternalSchema, indexAttributes, includeAttributes, indexType, _schemaManager.WriteContext, _schemaManager);

            // Ermitteln der Datenbank, in der die zentrale Objekttabelle abgelegt ist.
            SchemaDataConnector dataConnector = attributeClass.FirstTable.StoredIn;

            // The index is built in the database that stores the class's first table.
            AddIndex(newIndex, dataConnector);
            return newIndex;
        }

        /// <summary>
        /// Adds an index to an existing schema definition.
        /// </summary>
        /// <param name="newIndex">Index to add</param>
        /// <param name="dataConnector">Database in which the new index is stored.</param>
        internal void AddIndex(SchemaDataIndex newIndex, SchemaDataConnector dataConnector)
        {
            // The database comes first. If creating the index throws, it is never added to
            // DataIndexTable.
            _schemaBuilderDB.AddIndexToDb(newIndex, dataConnector);

            _schemaManager.DataIndexTable.Add(newIndex);
        }

        internal void RemoveSPSIndex(SPSIndex deleteSPSIndex)
        {
            // Only indexes registered in DataIndexTable can be removed this way.
            if (!_schemaManager.DataIndexTable.Contains(deleteSPSIndex.ID))
                throw new SPSDataEngineException(typeof(SchemaBuilderObjectType), "NotFoundInCollection");

            RemoveDataIndex(_schemaManager.DataIndexTable[deleteSPSIndex.ID]);
        }

        /// <summary>
        /// Removes an index from an existing schema definition, deletes its database representation and the index definition from the schema.
        /// </summary>
        /// <param name="dataIndex">Index to remove</param>
        internal void RemoveDataIndex(SchemaDataIndex dataIndex)
        {
            SchemaDataTable attrTable = null;

            // The last attribute that has a class decides the table. AddSPSIndex keeps all
            // attributes in one class.
            foreach (ObjectAttribute attr in dataIndex.ObjectAttributes.Values)
            {
                ObjectClass attrClass = attr.BelongsToSchemaObjectClass;
                if (attrClass != null)
                    attrTable = attrClass.FirstTable;
            }

            // If no attribute has an owning class, the database drop is skipped, but the
            // definition is still removed.
            if(attrTable != null)
                _schemaBuilderDB.DeleteIndexFromDb(dataIndex, attrTable, attrTable.StoredIn);

            // The Contains check lets this also run for indexes that were never registered.
            if (_schemaManager.DataIndexTable.Contains(dataIndex.ID))
                _schemaManager.DataIndexTable.Remove(dataIndex.ID);

            dataIndex.DeleteSelf(_schemaManager.WriteContext);
        }

        #endregion SPSIndex

        /// <summary>
        /// Creates an internal single-attribute index with a sequential GUID as its ID.
        /// </summary>
        internal void AddInternalIndexToAttribute(string indexName, SPSAttribute spsAttribute)
        {
            //Parent Type Index
            SPSIndex indexParentType = new SPSIndex(SequentialGuid.NewSqlGuid(), indexName, InternalType.Internal, AttributeIndexType.Index);
            // The index has a single key, and its name still passes the duplicate-name check in
            // AddSPSIndex.
            indexParentType.Attributes = new SPSAttribute[] { spsAttribute };
            AddSPSIndex(indexParentType);

            // The index is added to the builder's collection only after AddSPSIndex has succeeded.
            _schemaBuilder.Index.AddOnlyToCollection(indexParentType);
        }
    }
}
