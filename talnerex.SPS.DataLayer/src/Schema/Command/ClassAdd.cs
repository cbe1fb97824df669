namespace talnerex.SPS.DataLayer.Schema.Command
{
    using talnerex.SPS.DataLayer.Schema.Internal;


    /// <summary>
    /// Command class for adding an class.
    /// </summary>
    internal class ClassAdd : ClassCommand
    {
        /// <summary>
        /// Constructor for basic class.
        /// </summary>
        /// <param name="manager">Schema manager.</param>
        /// <param name="schemaBuilder">Schema builder.</param>
        /// <param name="spsClass">Class of schema builder.</param>
        public ClassAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass) : base(manager, schemaBuilder, spsClass)
        { }
        #region Command

        #region Redefined Methods
        /// <summary>
        /// Executes the internal deployment command.
        /// </summary>
        protected override void InternalExecute()
        {
            // Every class added through this command gets a clustered primary key. Changing this
            // value changes the key index of every class this command creates, and the schema
            // builder sees no other choice.
            SchemaBuilderObjectClass.AddSPSClass(ChangeSpsClass, PrimaryKeyIndex.PrimaryKeyClustered, true);
        }

        #endregion Redefined Methods

        #endregion Command
    }
}
