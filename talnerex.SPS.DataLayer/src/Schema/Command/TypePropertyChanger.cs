/*
 * Compares the edited type (SpsTypeToChange) with the stored type (TypeToChange) and calls
 * ObjectTypeBuilder for each difference it finds. It checks the name, the protection level, the
 * protection level and on-demand loading for each linked class, and the archive schema.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Handle changes needed
    /// </summary>
    internal class TypePropertyChanger : TypeCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsType"></param>
        public TypePropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSType spsType) : base(manager, schemaBuilder, spsType)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            if (SpsTypeToChange.Name != TypeToChange.Name)
            {
                ObjectTypeBuilder.RenameSPSType(SpsTypeToChange, SpsTypeToChange.Name);
            }

            if (SpsTypeToChange.ProtectionLevel != TypeToChange.ProtectionLevel)
            {
                ObjectTypeBuilder.UpdateProtectionLevelSPSType(SpsTypeToChange, SpsTypeToChange.ProtectionLevel);
            }

            // The loop runs over the stored type-to-class links, so an entry in the edited
            // dictionaries for a class with no stored link is never applied.
            foreach (var typeToClass in TypeToChange.ObjectTypeToClass)
            {
                // The ContainsKey check means a class missing from the edited dictionary counts as
                // unchanged and is skipped without an error.
                if (SpsTypeToChange.ProtectionLevelForClassId.ContainsKey(typeToClass.RelatedClass.ID) && SpsTypeToChange.ProtectionLevelForClassId[typeToClass.RelatedClass.ID] != typeToClass.ProtectionLevel)
                {
                    ObjectTypeBuilder.UpdateProtectionLevelTypeToClass(SpsTypeToChange, typeToClass.RelatedClass.ID,
                        SpsTypeToChange.ProtectionLevelForClassId[typeToClass.RelatedClass.ID]);
                }

                // Uses the same pattern as the protection level check above, applied to the
                // per-class on-demand load flag.
                if (SpsTypeToChange.OnDemandLoadForClassId.ContainsKey(typeToClass.RelatedClass.ID) && SpsTypeToChange.OnDemandLoadForClassId[typeToClass.RelatedClass.ID] != typeToClass.OnDemandLoad)
                {
                    ObjectTypeBuilder.UpdateOnDemandLoadTypeToClass(SpsTypeToChange, typeToClass.RelatedClass.ID,
                        SpsTypeToChange.OnDemandLoadForClassId[typeToClass.RelatedClass.ID]);
                }
            }

            // This only switches the archive schema on, when the edited type has it and the stored
            // type does not; the opposite case causes no call here.
            if (SpsTypeToChange.HasArchiveSchema && !TypeToChange.HasArchiveSchema)
            {
                ObjectTypeBuilder.EnableArchiveSchema(SpsTypeToChange);
            }
        }
        #endregion
    }
}
#endregion
