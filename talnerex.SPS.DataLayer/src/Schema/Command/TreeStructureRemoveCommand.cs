using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Representing the command to remove a tree structure
    /// </summary>
    internal class TreeStructureRemoveCommand : TreeStructureCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="objectTreeStructure"></param>
        public TreeStructureRemoveCommand(SchemaManager manager, SchemaBuilder schemaBuilder, ObjectTreeStructure objectTreeStructure) : base(manager, schemaBuilder, objectTreeStructure)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Removal of the command's ObjectTreeStructure is handed whole to the builder; nothing
            // here checks that the structure is still present.
            SchemaBuilderObjectTreeStructure.RemoveStructure(ObjectTreeStructure);
        }
        #endregion
    }
}
#endregion
