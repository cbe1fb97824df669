using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Handle changes needed
    /// </summary>
    internal class GroupPropertyChanger : GroupCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsGroup"></param>
        public GroupPropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSGroup spsGroup) : base(manager, schemaBuilder, spsGroup)
        {
        }
        #endregion

        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // The name is the only group property this command compares with the stored schema
            // group, so other differences pass without any call.
            if (SPSGroup.Name != SPSGroup.SchemaObjectGroup.Name)
            {
                // The new name comes from the in-memory group, while the stored name is the one
                // being replaced.
                SchemaBuilderObjectGroup.RenameSPSGroup(SPSGroup, SPSGroup.Name);
            }
        }
        #endregion
    }
}
#endregion
