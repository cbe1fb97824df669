using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Add an index
    /// </summary>
    internal class IndexAdd : IndexCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsIndex"></param>
        public IndexAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSIndex spsIndex) : base(manager, schemaBuilder, spsIndex)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Adds the index the command's SPSIndex describes, always passing false as the
            // builder's second argument. No existing-index check is made here.
            SchemaBuilderDataIndex.AddSPSIndex(SPSIndex, false);
        }
        #endregion
    }
}
#endregion
