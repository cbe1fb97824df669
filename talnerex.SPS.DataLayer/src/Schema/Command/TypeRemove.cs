using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Represents the command for removing a type
    /// </summary>
    internal class TypeRemove : TypeCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsType"></param>
        public TypeRemove(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType) : base(manager, schemaBuilder, spsType)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // Removal of SpsTypeToChange is handed whole to the type builder; nothing here checks
            // for classes still linked to the type.
            ObjectTypeBuilder.RemoveSPSType(SpsTypeToChange);
        }
        #endregion
    }
}
#endregion
