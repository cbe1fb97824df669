using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Creates a sps relation
    /// </summary>
    internal class RelationAdd : RelationCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsRelation"></param>
        public RelationAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSRelation spsRelation) : base(manager, schemaBuilder, spsRelation)
        {
        }
        #endregion

        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // The relation is created exactly as the command's SPSRelation describes it. Any check
            // on the related classes or a duplicate rests with the builder.
            SchemaBuilderObjectRelation.AddSPSRelation(SPSRelation);
        }
        #endregion
    }
}
#endregion
