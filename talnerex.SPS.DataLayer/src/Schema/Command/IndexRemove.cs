using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Removes an index
    /// </summary>
    internal class IndexRemove : IndexCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsIndex"></param>
        public IndexRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSIndex spsIndex) : base(manager, schemaBuilder, spsIndex)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Removal of the command's SPSIndex is handed whole to the builder; nothing here
            // checks whether the index is still present.
            SchemaBuilderDataIndex.RemoveSPSIndex(SPSIndex);
        }
        #endregion
    }
}
#endregion
