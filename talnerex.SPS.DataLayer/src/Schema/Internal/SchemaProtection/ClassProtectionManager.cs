/*
 * Guards schema edits to object classes and their attributes. Each Check method asks one
 * protection test, throws SPSSchemaBuilderException with a message key when the answer is no, and
 * otherwise returns without effect. Class-level edits use the strict IsUnprotectedClass. Adding
 * attributes and changing default values use the looser IsCustomizableClass. Most attribute edits
 * use IsCustomAttribute, which needs both a customizable class and a Custom attribute. All answers
 * read the Manager and IsProtected that the ProtectionManager constructor fixed, so an instance
 * keeps the protection flag it saw when it was built.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection
{
    internal class ClassProtectionManager : ProtectionManager
    {
        internal ClassProtectionManager(SchemaManager schemaManager)
          : base(schemaManager)
        { }

        /// <summary>
        /// Renaming passes only when protection is off, the manager does not hold the class, or the
        /// class is Custom or NotSet. A Customizable or Staging class is rejected here even though
        /// attributes may be added to it.
        /// </summary>
        internal void CheckClassRenameAllowed(Guid classId)
        {
            if (!IsUnprotectedClass(classId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomRenameForbidden");
        }

        internal void CheckClassDeleteAllowed(Guid classId)
        {
            if (!IsUnprotectedClass(classId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomDeleteForbidden");
        }

        /// <summary>
        /// Although it lacks the Check prefix, this throws like the others rather than returning a
        /// flag.
        /// </summary>
        internal void ChangeClassTypeAllowed(Guid classId)
        {
            if (!IsUnprotectedClass(classId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomChangeTypeForbidden");
        }

        /// <summary>
        /// Uses the wider class test, so a class at Custom, NotSet, Customizable or Staging level
        /// accepts new attributes.
        /// </summary>
        internal void CheckIsAllowedToAddAttribute(Guid classId)
        {
            if (!IsCustomizableClass(classId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeAddForbidden");
        }

        /// <summary>
        /// Removal goes through IsCustomAttribute, so in a Customizable class only attributes
        /// marked Custom can be removed; attributes at any other level stay.
        /// </summary>
        internal void CheckIsAllowedToRemoveAttribute(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeRemoveForbidden");
        }

        internal void CheckAttributeRenameAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeRenameForbidden");
        }

        internal void CheckAttributeChangeToCurrencyAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeChangeToCurrencyForbidden");
        }

        internal void CheckAttributeResizeDecimalAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeResizeDecimalForbidden");
        }

        internal void CheckAttributeConvertToTextAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeConvertToTextForbidden");
        }

        /// <summary>
        /// String resizing is the one attribute edit that also accepts a NotSet attribute of
        /// TextType or StringTypeShort, through IsCustomOrStringAttribute.
        /// </summary>
        internal void CheckAttributeResizeStringAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomOrStringAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeResizeStringForbidden");
        }

        internal void CheckAttributeChangeAllowNullAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeChangeAllowNullForbidden");
        }

        /// <summary>
        /// Unlike the other attribute checks, this one looks only at the class level. In any
        /// customizable class the default may change whatever the attribute's own level.
        /// </summary>
        internal void CheckAttributeChangeDefaultValueAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomizableClass(classId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeChangeDefaultValueForbidden");
        }

        internal void CheckAttributeChangeLanguageDependentAllowed(Guid classId, Guid attributeId)
        {
            if (!IsCustomAttribute(classId, attributeId))
                throw new SPSSchemaBuilderException(typeof(ClassProtectionManager), "ClassNotCustomizableAttributeChangeLanguageSupportForbidden");
        }

        /// <summary>
        /// Returns true when there is no manager, the class is unknown, or protection is off.
        /// Otherwise the class must be Custom, NotSet, Customizable or Staging, and the attribute
        /// must be missing from its table or marked Custom. For example, a Customizable class with
        /// a NotSet attribute gives false, and a class at any other level, such as System, gives
        /// false even for a Custom attribute.
        /// </summary>
        internal bool IsCustomAttribute(Guid classId, Guid attributeId)
        {
            // null is default Manager for base  
            if (Manager == null || !Manager.ContainsClass(classId))
                return true;
            // Always allow manipulation of protected classes from DB Maintenance tool
            // Only the regular user is restricted.
            if (!IsProtected)
                return true;

            if (Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Custom
              || Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.NotSet
              || Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Customizable
              || Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Staging)
            {
                ObjectClass oClass = Manager.GetClass(classId);
                //This can happen when a class is deleted, the corresponding action is skipped for all its attributes, but this method is called for each attribute
                if (oClass.AttributeTable.Contains(attributeId) == false
                    || oClass.AttributeTable[attributeId].ProtectionLevel == ProtectionLevel.Custom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same gate as IsCustomAttribute, but an attribute at NotSet level also passes when its
        /// value type is TextType or StringTypeShort. For example, in a Staging class a NotSet
        /// StringTypeShort attribute gives true, while a NotSet attribute of any other type gives
        /// false.
        /// </summary>
        private bool IsCustomOrStringAttribute(Guid classId, Guid attributeId)
        {
            // null is default Manager for base  
            if (Manager == null || !Manager.ContainsClass(classId))
                return true;
            // Always allow manipulation of protected classes from DB Maintenance tool
            // Only the regular user is restricted.
            if (!IsProtected)
                return true;

            if (Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Custom
              || Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.NotSet
              || Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Customizable
              || Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Staging)
            {
                ObjectClass oClass = Manager.GetClass(classId);
                //This can happen when a class is deleted, the corresponding action is skipped for all its attributes, but this method is called for each attribute
                if (oClass.AttributeTable.Contains(attributeId) == false
                    || (oClass.AttributeTable[attributeId].ProtectionLevel == ProtectionLevel.Custom)
                        || (oClass.AttributeTable[attributeId].ProtectionLevel == ProtectionLevel.NotSet
                        && (oClass.AttributeTable[attributeId].AttributeValueType == AttributeType.TextType
                            || oClass.AttributeTable[attributeId].AttributeValueType == AttributeType.StringTypeShort)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
