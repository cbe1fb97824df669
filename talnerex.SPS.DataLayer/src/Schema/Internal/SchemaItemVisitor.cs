namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// This class helps to visit all schema items.
    /// It is only there to address a generic response to
    /// the acceptance of instances of different schema item types.
    /// </summary>
    public abstract class SchemaItemVisitor
    {
        /// <summary>
        /// Accepts and processes the given basic schema class.
        /// The method Accept is overloaded for the different classes which are passed.
        /// </summary>
        /// <param name="basicSchemaClass">
        /// The basic schema class being accepted.
        /// </param>
        public abstract void Accept(BasicSchemaPublicClass basicSchemaClass);

        /// <summary>
        /// Accepts and processes the given basic schema class.
        /// The method Accept is overloaded for the different classes which are passed.
        /// </summary>
        /// <param name="basicSchemaClass">
        /// The basic schema class being accepted.
        /// </param>
        public abstract void Accept(ObjectClass basicSchemaClass);
        
        /// <summary>
        /// Accepts and processes the given basic schema attribute.
        /// The method Accept is overloaded for the different classes which are passed.
        /// </summary>
        /// <param name="objectAttribute">
        /// The basic schema attribute being accepted.
        /// </param>
        public abstract void Accept(ObjectAttribute objectAttribute);

        /// <summary>
        /// Accepts and processes the given basic schema class.
        /// The method Accept is overloaded for the different classes which are passed.
        /// </summary>
        /// <param name="basicSchemaClass">
        /// The basic schema class being accepted.
        /// </param>
        public abstract void Accept(ObjectType basicSchemaClass);

        /// <summary>
        /// Accepts and processes the given basic schema class.
        /// The method Accept is overloaded for the different classes which are passed.
        /// </summary>
        /// <param name="basicSchemaClass">
        /// The basic schema class being accepted.
        /// </param>
        public abstract void Accept(ObjectRelation basicSchemaClass);
    }
}
