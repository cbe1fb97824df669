/*
 * Builds, in memory, a schema that describes itself: six object classes covering object classes,
 * their attributes, relations between attributes, stored data attributes, data tables and data
 * connectors. Each class gets its own primary SchemaDataTable, and all six tables use the one
 * connector passed in. BuildBasicSchemaClass drives the process: it calls the per-class builders,
 * and once both classes of a pair exist, it links them with an ObjectRelation whose ends it looks
 * up by attribute name in each class's AttributeTable. Every per-class builder starts with
 * BuildBasicSchema for Name and ID, and all but BuildDataConnector then add IsSchemaObject through
 * AddIsSchemaObjectToBasicSchema. Stored attributes get a SchemaDataAttribute column of the same
 * name, while VirtualRelationEnd attributes get no column and point IDForVirtualRelation at their
 * class's ID attribute.
 */
using System;
using Valnonex.DataLayer.Common;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
    #region Using Directives

    #endregion

    /// <summary>
    /// Holds no state of its own. Each call constructs new objects with fresh ids from
    /// SequentialGuid.NewSqlGuid, and nothing in this class checks whether a class or table of the
    /// same name has already been built on the given SchemaManager.
    /// </summary>
    internal static class BasicSchemaBuilder
    {
        #region Methods

        /// <summary>
        /// Builds all six metadata classes in a fixed order and wires them with six relations. Each
        /// relation is created only after both of the classes it joins, because its ends come from
        /// AttributeTable lookups on those built classes; moving a relation above the builder of
        /// either class would not compile. In every relation here, the first end given is a
        /// VirtualRelationEnd attribute with no column, and the third is a stored GuidType
        /// attribute, so only the third end has a column in its table.
        /// </summary>
        public static ObjectClass BuildBasicSchemaClass(SchemaDataConnector defaultDataConnector, SchemaManager schemaManager)
        {
            // Builds the class that describes object classes. It owns the virtual 'Attributes' end
            // read by the first relation, and it is the only object this method hands back.
            var basicSchemaObjectClass = BuildObjectClass(defaultDataConnector, schemaManager);

            // Built before Attribute2Class because that relation reads
            // 'BelongsToSchemaObjectClass' from this class. The same object also supplies ends for
            // Relation2LeftAttribute, Relation2RightAttribute and DataAttribute2ObjectAttribute,
            // so it takes part in four of the six relations.
            var basicSchemaObjectAttribute = BuildObjectAttribute(defaultDataConnector, schemaManager);

            // OneToMany from the class's virtual 'Attributes' end to each attribute's stored,
            // non-null 'BelongsToSchemaObjectClass' Guid: one class, many attributes. Both strings
            // must match the names given in BuildObjectClass and BuildObjectAttribute exactly, or
            // the indexer will not reach the attribute created there.
            var virtualAttributeRelation = new ObjectRelation(SequentialGuid.NewSqlGuid(),
                                                              "Attribute2Class",
                                                              basicSchemaObjectClass.AttributeTable["Attributes"],
                                                              null,
                                                              basicSchemaObjectAttribute.AttributeTable["BelongsToSchemaObjectClass"],
                                                              null,
                                                              ObjectRelationType.OneToMany,
                                                              schemaManager);

            // The relation class must exist before the two Left and Right relations below, which
            // read its 'LeftAttribute' and 'RightAttribute'.
            var basicSchemaObjectRelation = BuildObjectRelation(defaultDataConnector, schemaManager);

            // Typed NullOrOneToOne, unlike the three OneToMany links. It joins the attribute
            // class's virtual 'ImplementedRelationLeft' end to the stored, non-null
            // 'LeftAttribute' Guid on the relation class.
            var virtualRelationAttributeRelationLeft = new ObjectRelation(SequentialGuid.NewSqlGuid(),
                                                                          "Relation2LeftAttribute",
                                                                          basicSchemaObjectAttribute.AttributeTable["ImplementedRelationLeft"],
                                                                          null,
                                                                          basicSchemaObjectRelation.AttributeTable["LeftAttribute"],
                                                                          null,
                                                                          ObjectRelationType.NullOrOneToOne,
                                                                          schemaManager);

            // Mirror of the left link: 'ImplementedRelationRight' to 'RightAttribute', also
            // NullOrOneToOne. A relation row therefore carries two separate stored Guids, one for
            // each side.
            var virtualRelationAttributeRelationRight = new ObjectRelation(SequentialGuid.NewSqlGuid(),
                                                                           "Relation2RightAttribute",
                                                                           basicSchemaObjectAttribute.AttributeTable["ImplementedRelationRight"],
                                                                           null,
                                                                           basicSchemaObjectRelation.AttributeTable["RightAttribute"],
                                                                           null,
                                                                           ObjectRelationType.NullOrOneToOne,
                                                                           schemaManager);

            // Needed before both DataAttribute2ObjectAttribute and DataAttribute2DataTable, and
            // each of those reads one of this class's two stored Guid attributes.
            var basicSchemaDataAttribute = BuildDataAttribute(defaultDataConnector, schemaManager);

            // NullOrOneToOne from the object attribute class's virtual
            // 'StoredInSchemaDataAttribute' end to the data attribute class's stored, non-null
            // 'BelongsToSchemaObjectAttribute' Guid.
            var virtualRelationDataAttributeAttribute = new ObjectRelation(SequentialGuid.NewSqlGuid(),
                                                                           "DataAttribute2ObjectAttribute",
                                                                           basicSchemaObjectAttribute.AttributeTable["StoredInSchemaDataAttribute"],
                                                                           null,
                                                                           basicSchemaDataAttribute.AttributeTable["BelongsToSchemaObjectAttribute"],
                                                                           null,
                                                                           ObjectRelationType.NullOrOneToOne,
                                                                           schemaManager);

            // The data table class is built after the data attribute class and before the
            // connector class, because it is the middle link of the two OneToMany relations that
            // follow.
            var basicSchemaDataTable = BuildDataTable(defaultDataConnector, schemaManager);

            // OneToMany: a table's virtual 'SchemaDataAttributes' end covers many data attributes,
            // and each of them stores its table in 'StoredInSchemaDataTable'. The relation is
            // named 'DataAttribute2DataTable', whatever the variable says.
            var virtualNotifierRelationDataTable = new ObjectRelation(SequentialGuid.NewSqlGuid(),
                                                                      "DataAttribute2DataTable",
                                                                      basicSchemaDataTable.AttributeTable["SchemaDataAttributes"],
                                                                      null,
                                                                      basicSchemaDataAttribute.AttributeTable["StoredInSchemaDataTable"],
                                                                      null,
                                                                      ObjectRelationType.OneToMany,
                                                                      schemaManager);

            // Built last because only the final relation needs it.
            var basicSchemaDataConnector = BuildDataConnector(defaultDataConnector, schemaManager);

            // OneToMany from a connector's virtual 'SchemaDataTables' end to each table's stored
            // 'StoredInSchemaDataConnector' Guid. Together with the links above, this closes the
            // chain connector, table, data attribute, object attribute, object class.
            var virtualNotifierRelationDataConnector = new ObjectRelation(SequentialGuid.NewSqlGuid(),
                                                                          "DataTable2DataConnector",
                                                                          basicSchemaDataConnector.AttributeTable["SchemaDataTables"],
                                                                          null,
                                                                          basicSchemaDataTable.AttributeTable["StoredInSchemaDataConnector"],
                                                                          null,
                                                                          ObjectRelationType.OneToMany,
                                                                          schemaManager);

            // Only the class-describing ObjectClass is returned. This method passes none of the
            // other five classes or the six relations back to its caller.
            return basicSchemaObjectClass;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        internal static ObjectClass BuildObjectClass(SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // Builds the class that describes object classes, with table 'SchemaObjectClass' on
            // the given connector. It ends up with three stored attributes, Name, ID and
            // IsSchemaObject, each with a column of the same name, plus the virtual 'Attributes'
            // end, which BuildBasicSchemaClass joins to the attribute class's
            // 'BelongsToSchemaObjectClass'.
            var basicSchemaObjectClass = new ObjectClass(SequentialGuid.NewSqlGuid(), "BasicSchemaObjectClass", schemaManager);

            // The class name and the table name differ ('BasicSchemaObjectClass' against
            // 'SchemaObjectClass'). The table must exist before the helpers below, because each of
            // them creates its columns on it.
            var basicSchemaObjectClassDataTable = new SchemaDataTable("SchemaObjectClass", SchemaDataTable.TableType.PrimaryTable, dataConnector, schemaManager);

            ObjectAttribute attributeID;
            // Adds Name and ID, and hands back the ID attribute, which the virtual end below
            // needs.
            BuildBasicSchema(basicSchemaObjectClass, basicSchemaObjectClassDataTable, out attributeID, schemaManager);

            // Adds the non-null int IsSchemaObject attribute and its column.
            AddIsSchemaObjectToBasicSchema(basicSchemaObjectClass, basicSchemaObjectClassDataTable, schemaManager);

            // VirtualRelationEnd, so no SchemaDataAttribute is created, and IDForVirtualRelation
            // points this end at the class's own ID attribute. The object is never read through
            // this variable again; BuildBasicSchemaClass reaches it by name through
            // AttributeTable["Attributes"].
            var attributeObjectAttributes = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                "Attributes",
                                                                basicSchemaObjectClass,
                                                                AttributeType.VirtualRelationEnd,
                                                                AttributeProxyRole.NotForProxy,
                                                                AttributeAllowNull.AllowNull,
                                                                schemaManager)
            {
                IDForVirtualRelation = attributeID
            };

            return basicSchemaObjectClass;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        internal static ObjectClass BuildObjectAttribute(SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // Builds the class that describes attributes, with table 'SchemaObjectAttribute'. Of
            // its thirteen attributes, ten are stored with columns of the same name: Name, ID,
            // IsSchemaObject, ValueType, UsedForProxy, AttributeLength, DefaultValue,
            // BelongsToSchemaObjectClass, IDForVirtualRelation and PrimaryKey. The other three are
            // virtual ends with no column: ImplementedRelationLeft, ImplementedRelationRight and
            // StoredInSchemaDataAttribute, and each is aimed at this class's ID.
            var basicSchemaObjectAttribute = new ObjectClass(SequentialGuid.NewSqlGuid(), "BasicSchemaAttributeClass", schemaManager);

            var basicSchemaObjectAttributeDataTable = new SchemaDataTable("SchemaObjectAttribute", SchemaDataTable.TableType.PrimaryTable, dataConnector, schemaManager);

            ObjectAttribute attributeID = null;
            // Fills attributeID, which all three virtual ends below reuse.
            BuildBasicSchema(basicSchemaObjectAttribute, basicSchemaObjectAttributeDataTable, out attributeID, schemaManager);

            AddIsSchemaObjectToBasicSchema(basicSchemaObjectAttribute, basicSchemaObjectAttributeDataTable, schemaManager);

            // Int, not nullable. Every stored attribute in this method takes the same three steps:
            // create the ObjectAttribute, create a SchemaDataAttribute of the same name on this
            // class's table, then link the two. Leaving out the link would leave the attribute
            // without its column object.
            var attributeValueType = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                         "ValueType",
                                                         basicSchemaObjectAttribute,
                                                         AttributeType.IntType,
                                                         AttributeProxyRole.NotForProxy,
                                                         AttributeAllowNull.NotAllowNull,
                                                         schemaManager);
            var attributeValueTypeData = new SchemaDataAttribute("ValueType", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeValueType.StoredInSchemaDataAttribute = attributeValueTypeData;

            var attributeUsedForProxy = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                            "UsedForProxy",
                                                            basicSchemaObjectAttribute,
                                                            AttributeType.IntType,
                                                            AttributeProxyRole.NotForProxy,
                                                            AttributeAllowNull.NotAllowNull,
                                                            schemaManager);
            var attributeUsedForProxyData = new SchemaDataAttribute("UsedForProxy", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeUsedForProxy.StoredInSchemaDataAttribute = attributeUsedForProxyData;

            var attributeLength = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                      "AttributeLength",
                                                      basicSchemaObjectAttribute,
                                                      AttributeType.IntType,
                                                      AttributeProxyRole.NotForProxy,
                                                      AttributeAllowNull.NotAllowNull,
                                                      schemaManager);
            var attributeLengthdata = new SchemaDataAttribute("AttributeLength", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeLength.StoredInSchemaDataAttribute = attributeLengthdata;

            var attributeDefaultValue = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                            "DefaultValue",
                                                            basicSchemaObjectAttribute,
                                                            AttributeType.StringType,
                                                            AttributeProxyRole.NotForProxy,
                                                            AttributeAllowNull.AllowNull,
                                                            schemaManager);

            // Length 200, set before the column object is created. Every other AttributeLength in
            // this file is set after the link; this is the only nullable stored string in this
            // method.
            attributeDefaultValue.AttributeLength = 200;
            var attributeDefaultValueData = new SchemaDataAttribute("DefaultValue", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeDefaultValue.StoredInSchemaDataAttribute = attributeDefaultValueData;

            // Virtual end with no column. BuildBasicSchemaClass joins it to the relation class's
            // 'LeftAttribute'.
            var attributeImplementedRelationLeft = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                       "ImplementedRelationLeft",
                                                                       basicSchemaObjectAttribute,
                                                                       AttributeType.VirtualRelationEnd,
                                                                       AttributeProxyRole.NotForProxy,
                                                                       AttributeAllowNull.AllowNull,
                                                                       schemaManager);
            attributeImplementedRelationLeft.IDForVirtualRelation = attributeID;

            // The right-side counterpart, joined to 'RightAttribute'.
            var attributeImplementedRelationRight = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                        "ImplementedRelationRight",
                                                                        basicSchemaObjectAttribute,
                                                                        AttributeType.VirtualRelationEnd,
                                                                        AttributeProxyRole.NotForProxy,
                                                                        AttributeAllowNull.AllowNull,
                                                                        schemaManager);
            attributeImplementedRelationRight.IDForVirtualRelation = attributeID;

            // Stored Guid, declared NotAllowNull, holding the owning class. It is the many end of
            // Attribute2Class.
            var attributeBelongsToSchemaClass = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                    "BelongsToSchemaObjectClass",
                                                                    basicSchemaObjectAttribute,
                                                                    AttributeType.GuidType,
                                                                    AttributeProxyRole.NotForProxy,
                                                                    AttributeAllowNull.NotAllowNull,
                                                                    schemaManager);
            var attributeBelongsToSchemaClassData = new SchemaDataAttribute("BelongsToSchemaObjectClass", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeBelongsToSchemaClass.StoredInSchemaDataAttribute = attributeBelongsToSchemaClassData;


            // A schema-level virtual end, joined in BuildBasicSchemaClass to the data attribute
            // class's 'BelongsToSchemaObjectAttribute'. It is separate from the
            // StoredInSchemaDataAttribute property assigned on each stored attribute in this file,
            // which links straight to a SchemaDataAttribute object.
            var attributeStoredInSchemaDataAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                           "StoredInSchemaDataAttribute",
                                                                           basicSchemaObjectAttribute,
                                                                           AttributeType.VirtualRelationEnd,
                                                                           AttributeProxyRole.NotForProxy,
                                                                           AttributeAllowNull.AllowNull,
                                                                           schemaManager);
            attributeStoredInSchemaDataAttribute.IDForVirtualRelation = attributeID;

            // Stored Guid column, declared AllowNull, unlike the non-null
            // 'BelongsToSchemaObjectClass' Guid above.
            var attributeIDForVirtualRelation = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                    "IDForVirtualRelation",
                                                                    basicSchemaObjectAttribute,
                                                                    AttributeType.GuidType,
                                                                    AttributeProxyRole.NotForProxy,
                                                                    AttributeAllowNull.AllowNull,
                                                                    schemaManager);
            var attributeIDForVirtualRelationData = new SchemaDataAttribute("IDForVirtualRelation", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeIDForVirtualRelation.StoredInSchemaDataAttribute = attributeIDForVirtualRelationData;

            // Stored int column, not nullable. It shares its name with the PrimaryKey property
            // that BuildBasicSchema sets on ID attributes.
            var attributePrimaryKey = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                          "PrimaryKey",
                                                          basicSchemaObjectAttribute,
                                                          AttributeType.IntType,
                                                          AttributeProxyRole.NotForProxy,
                                                          AttributeAllowNull.NotAllowNull,
                                                          schemaManager);
            var attributePrimaryKeyData = new SchemaDataAttribute("PrimaryKey", basicSchemaObjectAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributePrimaryKey.StoredInSchemaDataAttribute = attributePrimaryKeyData;

            return basicSchemaObjectAttribute;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        internal static ObjectClass BuildObjectRelation(SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // Builds the relation class with table 'SchemaObjectRelation' and eight stored
            // attributes, each with a column of the same name: Name, ID, IsSchemaObject,
            // RelationClass, LeftAttribute, RightAttribute, LeftNMAttribute and RightNMAttribute.
            // It has no virtual end of its own.
            var basicSchemaObjectRelation = new ObjectClass(SequentialGuid.NewSqlGuid(), "BasicSchemaObjectRelation", schemaManager);

            var basicSchemaObjectRelationDataTable = new SchemaDataTable("SchemaObjectRelation", SchemaDataTable.TableType.PrimaryTable, dataConnector, schemaManager);

            ObjectAttribute attributeID = null;
            BuildBasicSchema(basicSchemaObjectRelation, basicSchemaObjectRelationDataTable, out attributeID, schemaManager);

            AddIsSchemaObjectToBasicSchema(basicSchemaObjectRelation, basicSchemaObjectRelationDataTable, schemaManager);

            // The attribute and its column are both named 'RelationClass', so any lookup by name
            // has to use that string, not the variable's name.
            var attributeRelationType = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                            "RelationClass",
                                                            basicSchemaObjectRelation,
                                                            AttributeType.IntType,
                                                            AttributeProxyRole.NotForProxy,
                                                            AttributeAllowNull.NotAllowNull,
                                                            schemaManager);
            var attributeRelationTypeData = new SchemaDataAttribute("RelationClass", basicSchemaObjectRelationDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeRelationType.StoredInSchemaDataAttribute = attributeRelationTypeData;

            // LeftAttribute and RightAttribute are both NotAllowNull, so each relation row names
            // both sides. BuildBasicSchemaClass pairs them with the attribute class's
            // ImplementedRelationLeft and ImplementedRelationRight ends.
            var attributeLeftAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                             "LeftAttribute",
                                                             basicSchemaObjectRelation,
                                                             AttributeType.GuidType,
                                                             AttributeProxyRole.NotForProxy,
                                                             AttributeAllowNull.NotAllowNull,
                                                             schemaManager);
            var attributeLeftAttributeData = new SchemaDataAttribute("LeftAttribute", basicSchemaObjectRelationDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeLeftAttribute.StoredInSchemaDataAttribute = attributeLeftAttributeData;

            var attributeRightAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                              "RightAttribute",
                                                              basicSchemaObjectRelation,
                                                              AttributeType.GuidType,
                                                              AttributeProxyRole.NotForProxy,
                                                              AttributeAllowNull.NotAllowNull,
                                                              schemaManager);
            var attributeRightAttributeData = new SchemaDataAttribute("RightAttribute", basicSchemaObjectRelationDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeRightAttribute.StoredInSchemaDataAttribute = attributeRightAttributeData;

            // The two NM Guids are AllowNull, unlike LeftAttribute and RightAttribute, and none of
            // the six relations in this file uses either of them as an end.
            var attributeLeftNMAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                               "LeftNMAttribute",
                                                               basicSchemaObjectRelation,
                                                               AttributeType.GuidType,
                                                               AttributeProxyRole.NotForProxy,
                                                               AttributeAllowNull.AllowNull,
                                                               schemaManager);
            var attributeLeftNMAttributeData = new SchemaDataAttribute("LeftNMAttribute", basicSchemaObjectRelationDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeLeftNMAttribute.StoredInSchemaDataAttribute = attributeLeftNMAttributeData;

            var attributeRightNMAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                "RightNMAttribute",
                                                                basicSchemaObjectRelation,
                                                                AttributeType.GuidType,
                                                                AttributeProxyRole.NotForProxy,
                                                                AttributeAllowNull.AllowNull,
                                                                schemaManager);
            var attributeRightNMAttributeData = new SchemaDataAttribute("RightNMAttribute", basicSchemaObjectRelationDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeRightNMAttribute.StoredInSchemaDataAttribute = attributeRightNMAttributeData;

            return basicSchemaObjectRelation;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        public static ObjectClass BuildDataAttribute(SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // Builds the stored-column class with table 'SchemaDataAttribute'. It has seven stored
            // attributes and no virtual end: Name, ID, IsSchemaObject, DataValueType,
            // DataValueTypeLength, and the two non-null Guids StoredInSchemaDataTable and
            // BelongsToSchemaObjectAttribute.
            var basicSchemaDataAttribute = new ObjectClass(SequentialGuid.NewSqlGuid(), "BasicSchemaDataAttribute", schemaManager);

            var basicSchemaDataAttributeDataTable = new SchemaDataTable("SchemaDataAttribute", SchemaDataTable.TableType.PrimaryTable, dataConnector, schemaManager);

            ObjectAttribute attributeID;
            BuildBasicSchema(basicSchemaDataAttribute, basicSchemaDataAttributeDataTable, out attributeID, schemaManager);

            AddIsSchemaObjectToBasicSchema(basicSchemaDataAttribute, basicSchemaDataAttributeDataTable, schemaManager);

            var attributeDataValueType = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                             "DataValueType",
                                                             basicSchemaDataAttribute,
                                                             AttributeType.StringType,
                                                             AttributeProxyRole.NotForProxy,
                                                             AttributeAllowNull.NotAllowNull,
                                                             schemaManager);
            var attributeDataValueTypeData = new SchemaDataAttribute("DataValueType", basicSchemaDataAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeDataValueType.StoredInSchemaDataAttribute = attributeDataValueTypeData;
            // Capped at 50, against 200 for Name and DefaultValue.
            attributeDataValueType.AttributeLength = 50;

            // The attribute and its column are named 'DataValueTypeLength'; the variable's name
            // differs.
            var attributeDataValueLength = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                               "DataValueTypeLength",
                                                               basicSchemaDataAttribute,
                                                               AttributeType.IntType,
                                                               AttributeProxyRole.NotForProxy,
                                                               AttributeAllowNull.NotAllowNull,
                                                               schemaManager);
            var attributeDataValueTypeDataLength = new SchemaDataAttribute("DataValueTypeLength", basicSchemaDataAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeDataValueLength.StoredInSchemaDataAttribute = attributeDataValueTypeDataLength;

            // Declared NotAllowNull, so each data attribute row names its table. This is the many
            // end of DataAttribute2DataTable; the Guid below is the stored end of
            // DataAttribute2ObjectAttribute.
            var attributeStoredInSchemaDataTable = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                       "StoredInSchemaDataTable",
                                                                       basicSchemaDataAttribute,
                                                                       AttributeType.GuidType,
                                                                       AttributeProxyRole.NotForProxy,
                                                                       AttributeAllowNull.NotAllowNull,
                                                                       schemaManager);
            var attributeStoredInSchemaDataTableData = new SchemaDataAttribute("StoredInSchemaDataTable", basicSchemaDataAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeStoredInSchemaDataTable.StoredInSchemaDataAttribute = attributeStoredInSchemaDataTableData;

            var attributeBelongsToSchemaObjectAttribute = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                              "BelongsToSchemaObjectAttribute",
                                                                              basicSchemaDataAttribute,
                                                                              AttributeType.GuidType,
                                                                              AttributeProxyRole.NotForProxy,
                                                                              AttributeAllowNull.NotAllowNull,
                                                                              schemaManager);
            var attributeBelongsToSchemaObjectAttributeData = new SchemaDataAttribute("BelongsToSchemaObjectAttribute", basicSchemaDataAttributeDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeBelongsToSchemaObjectAttribute.StoredInSchemaDataAttribute = attributeBelongsToSchemaObjectAttributeData;

            return basicSchemaDataAttribute;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        internal static ObjectClass BuildDataTable(SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // Builds the table class with table 'SchemaDataTable': stored Name, ID, IsSchemaObject
            // and StoredInSchemaDataConnector, plus the virtual 'SchemaDataAttributes' end.
            var basicSchemaDataTable = new ObjectClass(SequentialGuid.NewSqlGuid(), "BasicSchemaDataTable", schemaManager);

            var basicSchemaDataTableDataTable = new SchemaDataTable("SchemaDataTable", SchemaDataTable.TableType.PrimaryTable, dataConnector, schemaManager);

            ObjectAttribute attributeID = null;
            BuildBasicSchema(basicSchemaDataTable, basicSchemaDataTableDataTable, out attributeID, schemaManager);

            AddIsSchemaObjectToBasicSchema(basicSchemaDataTable, basicSchemaDataTableDataTable, schemaManager);

            // Stored, non-null Guid of the owning connector; the many end of
            // DataTable2DataConnector.
            var attributeStoredInSchemaDataConnector = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                           "StoredInSchemaDataConnector",
                                                                           basicSchemaDataTable,
                                                                           AttributeType.GuidType,
                                                                           AttributeProxyRole.NotForProxy,
                                                                           AttributeAllowNull.NotAllowNull,
                                                                           schemaManager);
            var attributeStoredInSchemaDataConnectorData = new SchemaDataAttribute("StoredInSchemaDataConnector", basicSchemaDataTableDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeStoredInSchemaDataConnector.StoredInSchemaDataAttribute = attributeStoredInSchemaDataConnectorData;

            // Virtual end aimed at this class's ID. It is declared NotAllowNull, whereas the
            // virtual ends on the object class and attribute class are AllowNull.
            var attributeSchemaDataAttributes = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                    "SchemaDataAttributes",
                                                                    basicSchemaDataTable,
                                                                    AttributeType.VirtualRelationEnd,
                                                                    AttributeProxyRole.NotForProxy,
                                                                    AttributeAllowNull.NotAllowNull,
                                                                    schemaManager);
            attributeSchemaDataAttributes.IDForVirtualRelation = attributeID;

            return basicSchemaDataTable;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        public static ObjectClass BuildDataConnector(SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // Builds the connector class with table 'SchemaDataConnector'. Unlike the other five
            // class builders, it does not call AddIsSchemaObjectToBasicSchema, so its table gets
            // four columns: Name, ID, ConnectorType and ConnectorString. 'SchemaDataTables' is a
            // virtual end with no column.
            var basicSchemaDataConnector = new ObjectClass(SequentialGuid.NewSqlGuid(), "BasicSchemaDataConnector", schemaManager);

            var basicSchemaDataConnectorDataTable = new SchemaDataTable("SchemaDataConnector", SchemaDataTable.TableType.PrimaryTable, dataConnector, schemaManager);

            ObjectAttribute attributeID;
            BuildBasicSchema(basicSchemaDataConnector, basicSchemaDataConnectorDataTable, out attributeID, schemaManager);

            // ConnectorType and ConnectorString are the only attributes outside BuildBasicSchema
            // marked ForProxy, and both are nullable strings.
            var attributeConnectorType = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                             "ConnectorType",
                                                             basicSchemaDataConnector,
                                                             AttributeType.StringType,
                                                             AttributeProxyRole.ForProxy,
                                                             AttributeAllowNull.AllowNull,
                                                             schemaManager);
            var attributeConnectorTypeData = new SchemaDataAttribute("ConnectorType", basicSchemaDataConnectorDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeConnectorType.StoredInSchemaDataAttribute = attributeConnectorTypeData;
            attributeConnectorType.AttributeLength = 50;

            var attributeConnectorString = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                               "ConnectorString",
                                                               basicSchemaDataConnector,
                                                               AttributeType.StringType,
                                                               AttributeProxyRole.ForProxy,
                                                               AttributeAllowNull.AllowNull,
                                                               schemaManager);
            var attributeConnectorStringData = new SchemaDataAttribute("ConnectorString", basicSchemaDataConnectorDataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeConnectorString.StoredInSchemaDataAttribute = attributeConnectorStringData;
            // The lengths on this class are 50 for ConnectorType and 200 for ConnectorString.
            attributeConnectorString.AttributeLength = 200;

            var attributeSchemaDataTables = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                                "SchemaDataTables",
                                                                basicSchemaDataConnector,
                                                                AttributeType.VirtualRelationEnd,
                                                                AttributeProxyRole.NotForProxy,
                                                                AttributeAllowNull.NotAllowNull,
                                                                schemaManager);
            attributeSchemaDataTables.IDForVirtualRelation = attributeID;

            return basicSchemaDataConnector;
        }

        /// <summary>
        ///     Needs to be build outside a scope
        /// </summary>
        internal static void BuildBasicSchema(ObjectClass objectClass, SchemaDataTable dataTable, out ObjectAttribute attributeID, SchemaManager schemaManager)
        {
            // Gives a class its Name and ID attributes, each with a column of the same name in the
            // given table, and both ForProxy and NotAllowNull. Name is a string of length 200, and
            // ID is a Guid marked as primary key. The method has no branch, so attributeID is
            // always assigned; callers pass it to IDForVirtualRelation on their virtual ends.
            var attributeName = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                    "Name",
                                                    objectClass,
                                                    AttributeType.StringType,
                                                    AttributeProxyRole.ForProxy,
                                                    AttributeAllowNull.NotAllowNull,
                                                    schemaManager);
            var attributeNameData = new SchemaDataAttribute("Name", dataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeName.StoredInSchemaDataAttribute = attributeNameData;
            attributeName.AttributeLength = 200;

            attributeID = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                              "ID",
                                              objectClass,
                                              AttributeType.GuidType,
                                              AttributeProxyRole.ForProxy,
                                              AttributeAllowNull.NotAllowNull,
                                              schemaManager);
            var attributeIDData = new SchemaDataAttribute("ID", dataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeID.StoredInSchemaDataAttribute = attributeIDData;
            // Only ID, among the attributes built here, is marked PrimaryKey.
            attributeID.PrimaryKey = AttributePrimaryKey.PrimaryKey;
        }

        /// <summary>
        /// Adds a non-null int 'IsSchemaObject' attribute, with a column of the same name, to the
        /// given class and table. Five of the six class builders call it; BuildDataConnector does
        /// not.
        /// </summary>
        internal static void AddIsSchemaObjectToBasicSchema(ObjectClass objectClass, SchemaDataTable dataTable, SchemaManager schemaManager)
        {
            var attributeIsSchemaObject = new ObjectAttribute(SequentialGuid.NewSqlGuid(),
                                                              "IsSchemaObject",
                                                              objectClass,
                                                              AttributeType.IntType,
                                                              AttributeProxyRole.NotForProxy,
                                                              AttributeAllowNull.NotAllowNull,
                                                              schemaManager);
            var attributeDataIsSchemaObject = new SchemaDataAttribute("IsSchemaObject", dataTable, schemaManager);
            //explicit set the dependency so the proper Data object is generated
            attributeIsSchemaObject.StoredInSchemaDataAttribute = attributeDataIsSchemaObject;
        }

        #endregion
    }
}
