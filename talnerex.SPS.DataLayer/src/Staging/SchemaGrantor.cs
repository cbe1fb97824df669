namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// Basic is 0 and so is the default, though Mandatory creates fewer attributes.
    /// </summary>
    public enum AttributeCreation
    {
        /// <summary>
        /// Mandatory and Basic Attributes are created.
        /// </summary>
        Basic,
        /// <summary>
        /// Only Madatory Attributes are created
        /// </summary>
        Mandatory,
        /// <summary>
        /// All Attributes are Created, even User Defined Attriutes
        /// </summary>
        All
    }
    /// <summary>
    /// Members are in order of growing scope, None through All, as 0, 1 and 2.
    /// </summary>
    public enum RelationCreation
    {      
        /// <summary>
        /// No Relations are Used.
        /// </summary>
        None,
        /// <summary>
        /// Only Madatory Relations are created
        /// </summary>
        Mandatory,
        /// <summary>
        /// All Used Relations are created, even User Defined Relations
        /// </summary>
        All
    }
    /// <summary>
    /// None is 0, so an unset value creates no classes.
    /// </summary>
    public enum ClassCreation
    {
        None,
        /// <summary>
        /// Only classes the Provider is referenced are created.
        /// </summary>
        Mandatory,
        /// <summary>
        /// All present classes in the schema are Created
        /// </summary>
        All
    }

    /// <summary>
    /// Ignore is 0, so by default no check is made against the target schema and all tables are
    /// created.
    /// </summary>
    public enum SchemaValidation
    {
        /// <summary>
        /// No Validation against the target Schema is done, so all Tables are Created
        /// </summary>
        Ignore,
        /// <summary>
        /// Mandatory Target Tables are checked and copied if not equal
        /// </summary>
        Validate,
        /// <summary>
        /// All Target Tables are checked and copied if not equal
        /// </summary>
        Update
    }

}
