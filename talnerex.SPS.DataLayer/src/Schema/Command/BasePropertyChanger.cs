namespace talnerex.SPS.DataLayer.Schema.Command
{
    using talnerex.SPS.DataLayer.Schema.Builder;
    using talnerex.SPS.DataLayer.Schema.Internal;


    /// <summary>
    /// Command class for applying the culture values of a schema object.
    /// </summary>
    internal class BasePropertyChanger : SPSBaseCommand
    {
        /// <summary>
        /// Constructor for basic class.
        /// </summary>
        /// <param name="manager">Schema manager.</param>
        /// <param name="schemaBuilder">Schema builder.</param>
        /// <param name="spsBase">Base class of schema builder.</param>
        public BasePropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSBase spsBase) : base(manager, schemaBuilder, spsBase)
        {}
        #region Command

        /// <summary>
        /// Executes the internal deployment command.
        /// </summary>
        protected override void InternalExecute()
        {
            // The same SPSBase supplies both arguments, so the culture values are applied to the
            // internal object this wrapper holds and not to any other schema object. Pass a
            // different object here and the localized display values land elsewhere.
            SchemaBuilderPublicSchemaClass.SetCultureValuesToSchemaClass(SPSBase, SPSBase.InternalObject);
        }

        #endregion Command
    }
}
