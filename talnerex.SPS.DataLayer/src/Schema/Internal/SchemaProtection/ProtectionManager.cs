using System;

namespace talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection
{
    /// <summary>
    /// Base for the protection checks; each instance snapshots the schema manager and the engine's
    /// IsProtected flag at construction.
    /// </summary>
    internal abstract class ProtectionManager
    {
        internal static bool IsCustomItem(BasicSchemaPublicClass checkedItem)
        {
            var classVisitor = new IsCustomSchemaItem();
            checkedItem.AcceptVisitor(classVisitor);
            return classVisitor.IsCustomItem;
        }

        internal ProtectionManager(SchemaManager schemaManager)
        {
            // A null schema manager means the base schema; if that is also null, every check
            // treats items as unprotected.
            Manager = schemaManager ?? SPSDataEngine.Instance().BaseSchemaManager;
            // Read once, so a change to the engine flag afterwards does not affect an existing
            // instance.
            IsProtected = SPSDataEngine.Instance().IsProtected;
        }

        internal bool IsProtected { get; }
        internal SchemaManager Manager { get; }

        internal bool IsUnprotectedClass(Guid classId)
        {
            // null is default Manager for base  
            if (Manager == null) return true;

            ObjectClass cls = null;
            // The class is only looked up when protection is on; otherwise cls stays null and the
            // class counts as unprotected.
            if (Manager.ContainsClass(classId) && IsProtected)
            {
                cls = Manager.GetClass(classId);
            }

            // Custom Protection Level has been added to account for custom objects which have
            // been upgraded and now have "custom" protection level for what used to be "notset"
            return cls == null || cls.ProtectionLevel == ProtectionLevel.Custom ||
                   cls.ProtectionLevel == ProtectionLevel.NotSet;
        }

        protected bool IsCustomizableClass(Guid classId)
        {
            // null is default Manager for base  
            if (Manager == null) return true;

            ObjectClass cls = null;
            if (Manager.ContainsClass(classId) && IsProtected)
            {
                cls = Manager.GetClass(classId);
            }

            //protectionLevel custom support
            return cls == null || cls.ProtectionLevel == ProtectionLevel.Custom ||
                cls.ProtectionLevel == ProtectionLevel.NotSet ||
                cls.ProtectionLevel == ProtectionLevel.Customizable ||
                cls.ProtectionLevel == ProtectionLevel.Staging;
        }

        /// <summary>
        /// Unlike the other helpers, unknown ids or protection off yield false here, because
        /// callers use it to reject Staging classes.
        /// </summary>
        protected bool IsStagingClass(Guid classId)
        {
            // null is default Manager for base
            if (Manager == null || !Manager.ContainsClass(classId) || !IsProtected) return false;

            return Manager.GetClass(classId).ProtectionLevel == ProtectionLevel.Staging;
        }

        internal bool IsUnprotectedType(Guid typeId)
        {
            // null is default Manager
            if (Manager == null) return true;
            // Only Custom counts for types, so a NotSet type is protected even though a NotSet
            // class is not.
            if (!Manager.ObjectTypes.Contains(typeId) || !IsProtected) return true;

            return Manager.ObjectTypes[typeId].ProtectionLevel == ProtectionLevel.Custom;
        }
    }
}
