/*
 * Fills the class-rename hook for customizable classes by renaming names that are built from the
 * class name. Relation attributes on type classes become "Related<NewName>", with the type name in
 * front on simple custom type classes. Many-to-many link classes become
 * "SchemaRelation-<Left>2<Right>", with a number appended when that name is taken. Both renames go
 * through the base RenameSPSAttribute and RenameSPSClass, so they update every store.
 */
using System;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdChangerCustomizableClass : DdChanger
    {
        public DdChangerCustomizableClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass)
            : base(schemaBuilderSchemaClass)
        {
        }

        protected override void RelationHandlingForRenameClass(ObjectClass objectClass, string newName)
        {
            foreach (ObjectAttribute ai in objectClass.RelatedAttributesTable)
            {
                // Attributes that belong to type classes are handled here, and any other related
                // attribute falls to the many-to-many branch below.
                if (ai.BelongsToSchemaObjectClass.ClassType == ObjectClassType.CustomTypeClass
                    || ai.BelongsToSchemaObjectClass.ClassType == ObjectClassType.BasicSchemaTypeClass
                    || ai.BelongsToSchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                {
                    if (ai.ImplementedRelation != null && ai.ImplementedRelation.TypeRelation != TypeRelation.NoTypeRelation)
                    {
                        SPSClass spsSchemaClass = SchemaBuilder.Classes[ai.BelongsToSchemaObjectClass.ID];
                        if (spsSchemaClass == null)
                        {
                            throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "TypeClassNotFound");
                        }
                        // Only types that relate to this class and also appear in its
                        // UsedInTypeTable have their relation attribute renamed.
                        foreach (ObjectType type in Manager.ObjectTypes.Where(t => t.RelatedClasses.Contains(objectClass.ID)))
                        {
                            if (!objectClass.UsedInTypeTable.Contains(type.ID))
                                    continue;

                            SPSAttribute relAttribute = spsSchemaClass.AttributeCollection[ai.ID];

                            if (relAttribute == null)
                            {
                                throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "TypeAttributeNotFound");
                            }

                            // For example, when a class is renamed to "Invoice" for the type
                            // "Sales", a simple custom type class gets "SalesRelatedInvoice" and
                            // any other type class gets "RelatedInvoice".
                            string newClassName =
                                    (ai.BelongsToSchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass ? type.Name : "")
                                     + "Related" + newName;
                            RenameSPSAttribute(relAttribute, newClassName);
                        }
                    }
                }
                else if (ai.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                {
                    // The link class is taken from the left link attribute's owning class.
                    ObjectClass nmObjectClass = ai.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass;
                    SPSClass nmSPSClass = SchemaBuilder.Classes[nmObjectClass.ID];
                    if (nmSPSClass == null)
                    {
                        throw new SPSDataEngineException(typeof(SchemaBuilderObjectClass), "NMClassNotFound");
                    }
                    string newNMClassName;
                    // For example, with "Customer" on the left side and newName "Invoice", the
                    // link class becomes "SchemaRelation-Customer2Invoice"; on the right side it
                    // becomes "SchemaRelation-Invoice2Customer".
                    if (ai.RoleInRelation == AttributeRelationRole.LeftSide)
                        newNMClassName = "SchemaRelation-" + ai.BelongsToSchemaObjectClass.Name + "2" + newName;
                    else
                        newNMClassName = "SchemaRelation-" + newName + "2" + ai.BelongsToSchemaObjectClass.Name;

                    // If the name is taken in Manager or in the database, the suffixes 0, 1, 2 and
                    // so on are tried in turn, and the first free one is kept, such as
                    // "SchemaRelation-Customer2Invoice0".
                    if (Manager.ContainsClass(newNMClassName) || SchemaBuilderDb.TableExistInDb(nmSPSClass.SchemaObjectClass, newNMClassName))
                    {
                        int i = 0;
                        while (true)
                        {
                            if (!Manager.ContainsClass(newNMClassName + i.ToString()) && !SchemaBuilderDb.TableExistInDb(nmSPSClass.SchemaObjectClass, newNMClassName + i.ToString()))
                            {
                                newNMClassName = newNMClassName + i.ToString();
                                break;
                            }
                            i++;
                        }
                    }

                    // The recursive RenameSPSClass runs this hook again for the link class's own
                    // related attributes.
                    RenameSPSClass(nmSPSClass, newNMClassName);
                }
            }
        }
    }
}
