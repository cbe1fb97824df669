/*
 * Answers whether one schema item counts as custom. The item's AcceptVisitor dispatches to the
 * matching Accept overload, which builds a protection manager from the item's own SchemaManager.
 * That overload stores the answer in IsCustomItem, which the caller reads afterwards, as
 * ProtectionManager.IsCustomItem does.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection
{
    internal class IsCustomSchemaItem : SchemaItemVisitor
    {
        public bool IsCustomItem { get; private set; }

        /// <summary>
        /// A basic schema item that reaches this overload is never custom.
        /// </summary>
        public override void Accept(BasicSchemaPublicClass basicSchemaClass)
        {
            IsCustomItem = false;
        }

        public override void Accept(ObjectClass objectClass)
        {
            ClassProtectionManager classProtectionManager = new ClassProtectionManager(objectClass.SchemaManager);            
            IsCustomItem = classProtectionManager.IsUnprotectedClass(objectClass.ID);
        }

        public override void Accept(ObjectAttribute objectAttribute)
        {
            ClassProtectionManager classProtectionManager = new ClassProtectionManager(objectAttribute.SchemaManager);
            // An attribute is judged together with the class that owns it, so it counts as custom
            // only if that class is customizable too.
            IsCustomItem = classProtectionManager.IsCustomAttribute(objectAttribute.BelongsToSchemaObjectClass.ID, objectAttribute.ID);
        }

        public override void Accept(ObjectType objectType)
        {
            TypeProtectionManager typeProtectionManager = new TypeProtectionManager(objectType.SchemaManager);
            IsCustomItem = typeProtectionManager.IsUnprotectedType(objectType.ID);
        }

        public override void Accept(ObjectRelation objectRelation)
        {
            RelationProtectionManager relationProtectionManager = new RelationProtectionManager(objectRelation.SchemaManager);
            IsCustomItem = relationProtectionManager.IsUnprotectedRelation(objectRelation.ID);
        }
    }
}
