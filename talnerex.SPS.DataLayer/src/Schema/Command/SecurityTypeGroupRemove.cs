using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Removes a security type group
    /// </summary>
    internal class SecurityTypeGroupRemove : SecurityGroupCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsSecurityTypeGroup"></param>
        public SecurityTypeGroupRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSSecurityTypeGroup spsSecurityTypeGroup) : base(manager, schemaBuilder, spsSecurityTypeGroup)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Removal of the command's security type group is handed whole to the builder; nothing
            // here checks whether the group still exists.
            SchemaBuilderSecurityTypeGroup.RemoveSPSSecurityTypeGroup(SPSSecurityTypeGroup);
        }
        #endregion
    }
}
#endregion
