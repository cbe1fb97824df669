using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Removes the specified group
    /// </summary>
    internal class GroupRemove : GroupCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsGroup"></param>
        public GroupRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSGroup spsGroup) : base(manager, schemaBuilder, spsGroup)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Removal is handed whole to the builder for the command's SPSGroup. Nothing here
            // checks that the group still exists before the call.
            SchemaBuilderObjectGroup.RemoveSPSGroup(SPSGroup);
        }
        #endregion
    }
}
#endregion
