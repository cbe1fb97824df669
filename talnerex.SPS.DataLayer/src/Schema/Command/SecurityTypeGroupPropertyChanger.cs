using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Handles changes needed on properties
    /// </summary>
    internal class SecurityTypeGroupPropertyChanger : SecurityGroupCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsSecurityTypeGroup"></param>
        public SecurityTypeGroupPropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSSecurityTypeGroup spsSecurityTypeGroup) : base(manager, schemaBuilder, spsSecurityTypeGroup)
        {
        }
        #endregion

        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Unlike the other property changers, no stored name is compared first. The rename is
            // issued on every execution, including when the name is unchanged.
            SchemaBuilderSecurityTypeGroup.RenameSPSSecurityTypeGroup(SPSSecurityTypeGroup, SPSSecurityTypeGroup.Name);
        }
        #endregion
    }
}
