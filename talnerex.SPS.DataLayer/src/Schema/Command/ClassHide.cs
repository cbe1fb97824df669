using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Hide schema objects
    /// </summary>
    internal class ClassHide : ClassCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsClass"></param>
        public ClassHide(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass) : base(manager, schemaBuilder, spsClass)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Hiding is handed whole to the builder. Unlike the property changers, nothing is
            // compared with the stored class, so every execution issues the call.
            SchemaBuilderObjectClass.HideSPSClass(ChangeSpsClass);
        }
        #endregion
    }
}
#endregion
