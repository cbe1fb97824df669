using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Adds the security type group
    /// </summary>
    internal class SecurityTypeGroupAdd : SecurityGroupCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsSecurityTypeGroup"></param>
        public SecurityTypeGroupAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSSecurityTypeGroup spsSecurityTypeGroup) : base(manager, schemaBuilder, spsSecurityTypeGroup)
        {
        }
        #endregion


        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // The security type group is added exactly as the command describes it. Duplicate or
            // existence checks rest with the builder, not with this command.
            SchemaBuilderSecurityTypeGroup.AddSPSSecurityTypeGroup(SPSSecurityTypeGroup);
        }
        #endregion
    }
}
#endregion
