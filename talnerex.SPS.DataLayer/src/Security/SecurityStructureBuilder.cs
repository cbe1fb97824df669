/*
 * Turns a SecuritySchema into a SchemaDefinitionSecurityStructure for one common class, sorting
 * each security attribute into a hierarchy, list-relation or scalar definition. It returns null
 * when there is no schema or when the schema was defined for another class. Each entry is built
 * from schema metadata of the attribute. An inconsistent schema raises SPSSchemaBuilderException
 * with the attribute ID.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Security
{
    internal class SecurityStructureBuilder
    {
        internal static SchemaDefinitionSecurityStructure CreateSchemaSecurityStructure(SecuritySchema securitySchema, ObjectClass commonClass)
        {
            // A null result means this class gets no security structure; only the class the schema
            // was defined for gets one.
            if (securitySchema == null || securitySchema.SecurityBaseClassId != commonClass.ID)
            {
                return null;
            }

            var result = new SchemaDefinitionSecurityStructure();

            result.CommonClassTableName = commonClass.FirstTable.Name;
            result.CommonClassSchemaId = commonClass.ID;
            result.HasArchiveSchema = commonClass.HasArchiveSchema;
            // All three lists start empty, so a schema without attributes yields a structure with
            // empty lists.
            result.Hierarchie = new List<SchemaDefinitionSecurityStructure.HierarchieDefinition>();
            result.ListRelation = new List<SchemaDefinitionSecurityStructure.ListRelationDefinition>();
            result.ScalarValue = new List<SchemaDefinitionSecurityStructure.ScalarValueDefinition>();

            foreach (SecurityAttribute securityAttribute in securitySchema.SecurityAttributes)
            {
                // Attributes are looked up by AttributeId in the schema manager of the common
                // class.
                ObjectAttribute attribute = commonClass.SchemaManager.ObjectAttributes[securityAttribute.AttributeId];

                // The structure flag is checked first, then non-int attributes become list
                // relations and int attributes become scalar entries carrying only the stored
                // column name and attribute ID; each attribute lands in exactly one list.
                if (securityAttribute.IsStructure)
                {
                    // Schicht/Abteilung (Treeview Hierarchie)
                    if (attribute.UsedInObjectTreeStructure == null)
                    {
                        // A structure attribute must belong to a tree structure.
                        throw new SPSSchemaBuilderException(typeof (Schema.Builder.SchemaBuilderDb), "StructureAttributeNotInStructure", securityAttribute.AttributeId);
                    }

                    string useTSColumnName = null;
                    string commonClassTSColumnName = null;
                    // For trees that are not self-joins, both column names come from the tree's
                    // object type, one for the related class and one for the common class; for
                    // self-joins both stay null.
                    if (attribute.UsedInObjectTreeStructure.IsSelfJoin == false) // Position/Verwendung oder Dienststelle/Organigramm
                    {
                        useTSColumnName = attribute.UsedInObjectTreeStructure.ForObjectType.GetUsedInTypeColumnName(attribute.RelationOtherSide);
                        commonClassTSColumnName = attribute.UsedInObjectTreeStructure.ForObjectType.GetUsedInTypeColumnName(commonClass);
                    }

                    // Besides the stored column name and tree data, a security column name is
                    // built, for example "Security-Region" for an attribute named Region.
                    result.Hierarchie.Add(new SchemaDefinitionSecurityStructure.HierarchieDefinition(attribute.StoredInSchemaDataAttribute.Name,
                                                            attribute.UsedInObjectTreeStructure.ForObjectType.ID,
                                                            attribute.UsedInObjectTreeStructure.PathClass.FirstTable.Name,
                                                            securityAttribute.HierarchieDimensionTable,
                                                            "Security-"+attribute.Name,
                                                            attribute.RelationOtherSide.FirstTable.Name,
                                                            useTSColumnName,
                                                            commonClassTSColumnName));
                }
                else if (securityAttribute.AttributeType != AttributeType.IntType)
                {
                    // Verhaeltnisgruppe (N-M Beziehung)
                    if (attribute.RoleInRelation == global::talnerex.SPS.DataLayer.Schema.AttributeRelationRole.NoRelation)
                    {
                        throw new SPSSchemaBuilderException(typeof(Schema.Builder.SchemaBuilderDb), "RelationAttributeNotInRelation", securityAttribute.AttributeId);
                    }

                    // Exactly one object type must use the related class; zero and several types
                    // raise different errors.
                    if (attribute.RelationOtherSide.UsedInTypeTable.Count == 0)
                    {
                        throw new SPSSchemaBuilderException(typeof(Schema.Builder.SchemaBuilderDb), "ListDimensionAttributeNotInType", securityAttribute.AttributeId);
                    }

                    // More than one type makes the choice ambiguous, so only a single type is
                    // accepted.
                    if (attribute.RelationOtherSide.UsedInTypeTable.Count > 1)
                    {
                        throw new SPSSchemaBuilderException(typeof(Schema.Builder.SchemaBuilderDb), "ListDimensionAttributeAmbigousType", securityAttribute.AttributeId);
                    }

                    ObjectType objectType = attribute.RelationOtherSide.UsedInTypeTable.GetFirst();

                    // Die Type benoetigt die Common-Class um das Dimensions-Delete per Datenbank ausfuehren zu koennen.
                    Guid typeId = objectType.ID;
                    // Checked by the common class ID among the type's related classes.
                    if (objectType.RelatedClasses.Contains(commonClass.ID) == false)
                    {
                        throw new SPSSchemaBuilderException(typeof(Schema.Builder.SchemaBuilderDb), "ListDimensionAttributeTypeWithoutCommonClass", securityAttribute.AttributeId);
                    }

                    // Uses the same "Security-" naming as the hierarchy; both column names are
                    // resolved on the single object type, one for the related class and one for
                    // the common class.
                    result.ListRelation.Add(new SchemaDefinitionSecurityStructure.ListRelationDefinition(attribute.StoredInSchemaDataAttribute.Name,
                                                            securityAttribute.RelationDimensionTable,
                                                            typeId,
                                                            "Security-" + attribute.Name,
                                                            attribute.RelationOtherSide.FirstTable.Name,
                                                            objectType.GetUsedInTypeColumnName(attribute.RelationOtherSide),
                                                            objectType.GetUsedInTypeColumnName(commonClass)));
                }
                else if (securityAttribute.AttributeType == AttributeType.IntType)
                {
                    // Rechte im skalaren Wert
                    result.ScalarValue.Add(new SchemaDefinitionSecurityStructure.ScalarValueDefinition(attribute.StoredInSchemaDataAttribute.Name,
                                                              attribute.ID));
                }
            }

            return result;
        }
    }
}
