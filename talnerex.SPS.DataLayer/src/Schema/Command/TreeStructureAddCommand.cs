using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Representing the command to add a tree structure
    /// </summary>
    internal class TreeStructureAddCommand : TreeStructureCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="objectTreeStructure"></param>
        public TreeStructureAddCommand(SchemaManager manager, SchemaBuilder schemaBuilder, ObjectTreeStructure objectTreeStructure) : base(manager, schemaBuilder, objectTreeStructure)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // The command's ObjectTreeStructure is added exactly as given. Any check for an
            // existing structure or its classes rests with the builder.
            SchemaBuilderObjectTreeStructure.AddStructure(ObjectTreeStructure);
        }
        #endregion
    }
}
#endregion
