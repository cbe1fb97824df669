using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Removes the specified sps relation
    /// </summary>
    internal class RelationRemove : RelationCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsRelation"></param>
        public RelationRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSRelation spsRelation) : base(manager, schemaBuilder, spsRelation)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Removal of the command's SPSRelation is handed whole to the builder; no check on
            // existence or dependent objects is made here.
            SchemaBuilderObjectRelation.RemoveSPSRelation(SPSRelation);
        }
        #endregion
    }
}
#endregion
