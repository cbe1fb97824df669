using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Handle changed relation properties
    /// </summary>
    internal class RelationPropertyChanger : RelationCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsRelation"></param>
        public RelationPropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSRelation spsRelation) : base(manager, schemaBuilder, spsRelation)
        {
        }
        #endregion

        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            //Rename the relation
            if (SPSRelation.Name != SPSRelation.SchemaObjectRelation.Name)
            {
                // Each relation property is compared with the stored schema relation and written
                // only when it differs. The rename runs first, before cascade and protection.
                SchemaBuilderObjectRelation.RenameSPSRelation(SPSRelation, SPSRelation.Name);
            }
            //Change the cascade of the relation
            if (SPSRelation.RelationCascade != SPSRelation.SchemaObjectRelation.RelationCascade)
            {
                // The cascade setting is sent as the full new value, not as a difference from the
                // stored one.
                SchemaBuilderObjectRelation.UpdateCascadeSPSRelation(SPSRelation, SPSRelation.RelationCascade);
            }

            //change protection level
            if (SPSRelation.ProtectionLevel != SPSRelation.SchemaObjectRelation.ProtectionLevel)
            {
                // The protection level is updated on its own, so a relation whose name and cascade
                // are unchanged can still get a new level.
                SchemaBuilderObjectRelation.UpdateProtectionLevelSPSRelation(SPSRelation, SPSRelation.ProtectionLevel);
            }
        }
        #endregion
    }
}
#endregion
