/*
 * Compares the edited class (ChangeSpsClass) with the schema object it was loaded from
 * (SchemaObjectClass) and makes one SchemaBuilderObjectClass call for each property that differs:
 * name, history flag, protection level and class type. Each check stands alone, so an unchanged
 * property causes no call. When several properties changed in one run, they are applied in that
 * fixed order: name, history, protection level, then type.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

#region Namespace declaration
namespace talnerex.SPS.DataLayer.Schema.Command
{
    /// <summary>
    /// Handle changes needed on changed properties of a class
    /// </summary>
    internal class ClassPropertyChanger : ClassCommand
    {
        #region con-/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="schemaBuilder"></param>
        /// <param name="spsClass"></param>
        public ClassPropertyChanger(SchemaManager manager, SchemaBuilder schemaBuilder, SPSClass spsClass) : base(manager, schemaBuilder, spsClass)
        {
        }
        #endregion

        #region Overrides of Command

        /// <summary>
        /// Executes the command internally
        /// </summary>
        protected override void InternalExecute()
        {
            //rename the class
            if (ChangeSpsClass.Name != ChangeSpsClass.SchemaObjectClass.Name)
                SchemaBuilderObjectClass.RenameSPSClass(ChangeSpsClass, ChangeSpsClass.Name);
            
            //change the DisableHistory-Property
            if (ChangeSpsClass.DisableHistory != ChangeSpsClass.SchemaObjectClass.DisableHistory)
            {
                // The new flag value picks which builder method runs: true calls
                // DisableHistoryForClass and false calls EnableHistoryForClass, so the flag itself
                // is never passed on.
                if(ChangeSpsClass.DisableHistory)
                    SchemaBuilderObjectClass.DisableHistoryForClass(ChangeSpsClass);
                else
                    SchemaBuilderObjectClass.EnableHistoryForClass(ChangeSpsClass);
            }
            
            //change the ProtectionLEvel of the class
            if (ChangeSpsClass.ProtectionLevel != ChangeSpsClass.SchemaObjectClass.ProtectionLevel)
            {
                // The new level comes from the edited class, not from the stored schema object.
                SchemaBuilderObjectClass.UpdateProtectionLevelSPSClass(ChangeSpsClass, ChangeSpsClass.ProtectionLevel);
            }

            //change the ClassType
            if (ChangeSpsClass.ClassType != ChangeSpsClass.SchemaObjectClass.ClassType)
            {
                // Only three target types have a branch; if ClassType changed to any other
                // ObjectClassType value, none of these branches match and no builder call is made
                // for the type.
                if(ChangeSpsClass.ClassType == ObjectClassType.CustomClass)
                    SchemaBuilderObjectClass.ChangeToCustomClass(ChangeSpsClass);
                else if(ChangeSpsClass.ClassType == ObjectClassType.CustomCommonClass)
                    SchemaBuilderObjectClass.ChangeToCommonClass(ChangeSpsClass);
                else if (ChangeSpsClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
                    SchemaBuilderObjectClass.ChangeToSimpleCustomTypeClass(ChangeSpsClass);
            }
        }
        #endregion
    }
}
#endregion
