using talnerex.SPS.DataLayer.Schema.Internal;
using SequentialGuid;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Add a new type
    /// </summary>
    internal class TypeAdd : TypeCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsType"></param>
        public TypeAdd(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType) : base(manager, schemaBuilder, spsType)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            // A fresh sequential SQL GUID becomes the new type's id, so ids sort in creation order
            // under SQL Server. Running the command twice yields two different ids.
            ObjectTypeBuilder.AddSPSType(SpsTypeToChange, SequentialGuid.NewSqlGuid());
        }
        #endregion
    }
}
#endregion
