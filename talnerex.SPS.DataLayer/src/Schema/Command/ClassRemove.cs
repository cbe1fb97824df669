using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Command
{

    /// <summary>
    /// Command class for remove an class.
    /// </summary>
    internal class ClassRemove : ClassCommand
    {
        /// <summary>
        /// Constructor for basic class.
        /// </summary>
        /// <param name="manager">Schema manager.</param>
        /// <param name="schemaBuilder">Schema builder.</param>
        /// <param name="spsClass">Class of schema builder.</param>
        public ClassRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass) : base(manager, schemaBuilder, spsClass)
        {}
        #region Command

        #region Redefined Methods
        /// <summary>
        /// Executes the internal remove command.
        /// </summary>
        protected override void InternalExecute()
        {
            // Mirrors ClassAdd and acts on the ChangeSpsClass given to the constructor. Unlike the
            // add call, removal takes no key index option, only the class.
            SchemaBuilderObjectClass.RemoveSPSClass(ChangeSpsClass);
        }

        #endregion Redefined Methods

        #endregion Command
    }
}
