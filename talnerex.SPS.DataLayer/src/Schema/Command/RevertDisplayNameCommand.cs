using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Representing the command for revert display name to original changes
    /// </summary>
    internal class RevertDisplayNameCommand : SPSBaseCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsBase"></param>
        public RevertDisplayNameCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSBase spsBase) : base(manager, schemaBuilder, spsBase)
        {
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Internal excution of the command
        /// </summary>
        protected override void InternalExecute()
        {
            // Both the SPS object and its InternalObject go to the builder, which sets the schema
            // class display name back to its original value. It runs on every execution.
            SchemaBuilderPublicSchemaClass
                .RevertDisplayNameToOriginalForSchemaClass(SPSBase,
                    SPSBase.InternalObject);
        }
        #endregion
    }
}
#endregion
