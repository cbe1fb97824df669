using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Create the specified group
    /// </summary>
    internal class GroupAdd : GroupCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsGroup"></param>
        public GroupAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSGroup spsGroup) : base(manager, schemaBuilder, spsGroup)
        {
        }
        #endregion

        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // The group is added exactly as the command's SPSGroup describes it. No existing-group
            // check happens here, so any duplicate handling rests with the builder.
            SchemaBuilderObjectGroup.AddSPSGroup(SPSGroup);
        }
        #endregion
    }
}
#endregion
