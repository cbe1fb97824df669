using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Representing the command for reverting meta info to original changes
    /// </summary>
    internal class RevertMetaInfoCommand : SPSBaseCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsBase"></param>
        public RevertMetaInfoCommand(SchemaManager manager, SchemaBuilder schemaBuilder, SPSBase spsBase) : base(manager, schemaBuilder, spsBase)
        {
        }
        #endregion

        /// <summary>
        /// Internal excution of the command
        /// </summary>
        protected override void InternalExecute()
        {
            // Same pattern as the display name revert: the SPS object and its InternalObject go to
            // the builder, which restores the original meta info for that schema class.
            SchemaBuilderPublicSchemaClass
                .RevertMetaInfoToOriginalForSchemaClass(SPSBase,
                    SPSBase.InternalObject);
        }
    }
}
#endregion
