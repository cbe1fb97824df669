/*
 * Guards schema edits to object types and to the classes they contain, throwing
 * SPSSchemaBuilderException with a message key when a test fails. Delete and rename need a Custom
 * type. Adding a class, removing a class and changing on-demand loading need a customizable type
 * plus a per-class check. The archive-schema switch is refused for System or Internal types while
 * protection is on. IsCustomizableType, IsCustomType and IsCustomAddedClassInType all return true
 * when there is no manager, the type is unknown, or protection is off.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection
{
    internal class TypeProtectionManager : ProtectionManager
    {
        internal TypeProtectionManager(SchemaManager schemaManager) : base(schemaManager)
        {
        }

        internal void CheckTypeDeleteAllowed(Guid typeId)
        {
            if (!IsUnprotectedType(typeId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "TypeNotCustomDeleteForbidden");
        }

        internal void CheckTypeRenameAllowed(Guid typeId)
        {
            if (!IsUnprotectedType(typeId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "TypeNotCustomRenameForbidden");
        }

        /// <summary>
        /// The type is checked before the class, so a protected type reports the type error even
        /// when the class is also protected. The class must be Custom, NotSet or Customizable,
        /// since Staging is rejected.
        /// </summary>
        internal void CheckClassAddToTypeAllowed(Guid typeId, Guid classId)
        {
            if (!IsCustomizableType(typeId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "TypeNotCustomizableAddClassForbidden");
            if (!IsCustomizableClass(classId) || IsStagingClass(classId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "ClassNotCustomizableAddToTypeForbidden");
        }

        internal void CheckClassRemoveFromTypeAllowed(Guid typeId, Guid classId)
        {
            // A Custom type lets any class be removed with no further checks. Otherwise the type
            // must be customizable, the class customizable, and the class's membership in the type
            // marked Custom, checked in that order.
            if (IsCustomType(typeId)) return;
            if (!IsCustomizableType(typeId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "TypeNotCustomizableRemoveClassForbidden");
            if (!IsCustomizableClass(classId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "ClassNotCustomizableRemoveFromTypeForbidden");
            if (!IsCustomAddedClassInType(typeId, classId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "ClassNotCustomAddedRemoveFromTypeForbidden");
        }

        /// <summary>
        /// There is no class-level test here: only the type's level and how the class was added to
        /// the type count.
        /// </summary>
        internal void CheckTypeOnDemandLoadForClassChange(Guid typeId, Guid classId)
        {
            if (!IsCustomizableType(typeId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "TypeNotCustomizableOnDemandLoadChangeClassForbidden");
            if (!IsCustomAddedClassInType(typeId, classId))
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "ClassNotCustomOnDemandLoadChangeClassInTypeForbidden");
        }

        /// <summary>
        /// Reads the protection level the type records for this class, not the class's own level.
        /// </summary>
        private bool IsCustomAddedClassInType(Guid typeId, Guid classId)
        {
            // null is default Manager
            if (Manager == null) return true;

            if (!Manager.ObjectTypes.Contains(typeId) || !IsProtected) return true;

            return Manager.ObjectTypes[typeId].GetProtectionLevelForClass(classId) == ProtectionLevel.Custom;
        }

        /// <summary>
        /// Types have no Staging tier in this test: Custom, NotSet and Customizable pass.
        /// </summary>
        private bool IsCustomizableType(Guid typeId)
        {
            // null is default Manager
            if (Manager == null) return true;

            if (!Manager.ObjectTypes.Contains(typeId) || !IsProtected) return true;

            var prLevel = Manager.ObjectTypes[typeId].ProtectionLevel;
            //protectionLevel custom support
            return prLevel == ProtectionLevel.Custom ||
                prLevel == ProtectionLevel.NotSet ||
                prLevel == ProtectionLevel.Customizable;
        }

        private bool IsCustomType(Guid typeId)
        {
            // null is default Manager
            if (Manager == null) return true;

            if (!Manager.ObjectTypes.Contains(typeId) || !IsProtected) return true;

            return Manager.ObjectTypes[typeId].ProtectionLevel == ProtectionLevel.Custom;
        }

        internal void CheckTypeEnableArchiveSchema(Guid id)
        {
            // With protection off any level passes; otherwise System and Internal types are
            // refused and every other level passes.
            if (IsProtected && (Manager.ObjectTypes[id].ProtectionLevel == ProtectionLevel.System ||
                                Manager.ObjectTypes[id].ProtectionLevel == ProtectionLevel.Internal))
            {
                throw new SPSSchemaBuilderException(typeof(TypeProtectionManager), "TypeSetArchiveSchemaOnlyInstallMode");
            }
        }
    }
}
