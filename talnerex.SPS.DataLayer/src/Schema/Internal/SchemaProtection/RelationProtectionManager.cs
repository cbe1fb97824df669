/*
 * Guards schema edits to relations and tree structures, throwing SPSSchemaBuilderException with a
 * message key when a protection test fails. Renaming and removing a relation need a Custom
 * relation. Structures are judged by their object type. Adding a relation is judged by the classes
 * at both ends.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection
{
    internal class RelationProtectionManager : ProtectionManager
    {
        internal RelationProtectionManager(SchemaManager schemaManager)
          : base(schemaManager)
        { }

        internal void CheckRelationRenameAllowed(Guid relationId)
        {
            if (!IsUnprotectedRelation(relationId))
                throw new SPSSchemaBuilderException(typeof(RelationProtectionManager), "RelationNotCustomRenameForbidden");
        }

        internal void CheckRelationStructureCreateAllowed(Guid typeId, Guid relationId)
        {
            if (!(IsUnprotectedRelation(relationId) && IsUnprotectedType(typeId)))
                throw new SPSSchemaBuilderException(typeof(RelationProtectionManager), "RelationOrTypeNotCustomStructureCreateForbidden");
        }

        /// <summary>
        /// An unknown structure id passes without a check; for a known one, only the protection of
        /// the type the tree belongs to counts.
        /// </summary>
        internal void CheckRelationStructureRemoveAllowed(Guid structureId)
        {
            if (Manager.ObjectTreeStructures.Contains(structureId))
            {
                ObjectTreeStructure tree = Manager.ObjectTreeStructures[structureId];
                if (!IsUnprotectedType(tree.ForObjectType.ID))
                    throw new SPSSchemaBuilderException(typeof(RelationProtectionManager), "TypeNotCustomStructureRemoveForbidden");
            }
        }

        internal void CheckRelationAddAllowed(Guid leftClassId, Guid rightClassId)
        {
            // A Staging class passes IsCustomizableClass but is caught by IsStagingClass, so both
            // ends must be Custom, NotSet or Customizable.
            if (!IsCustomizableClass(leftClassId) || !IsCustomizableClass(rightClassId) || IsStagingClass(leftClassId) || IsStagingClass(rightClassId))
                throw new SPSSchemaBuilderException(typeof(RelationProtectionManager), "RelationForClassProtectedCreateForbidden");
        }

        internal void CheckRelationRemoveAllowed(Guid relationId)
        {
            if (!IsUnprotectedRelation(relationId))
                throw new SPSSchemaBuilderException(typeof(RelationProtectionManager), "RelationNotCustomRemoveForbidden");
        }

        /// <summary>
        /// Unlike classes, a relation at NotSet level counts as protected here; once protection is
        /// on and the relation is known, only Custom passes.
        /// </summary>
        internal bool IsUnprotectedRelation(Guid relationId)
        {
            // null is default Manager
            if (Manager == null || !Manager.ObjectRelations.Contains(relationId) || !IsProtected)
                return true;

            return Manager.ObjectRelations[relationId].ProtectionLevel == ProtectionLevel.Custom;
        }
    }
}
