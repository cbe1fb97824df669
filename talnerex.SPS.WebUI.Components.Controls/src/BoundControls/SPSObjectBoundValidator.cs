/*
 * Checks whether a bound control's SpsClass and SpsAttribute name a class and attribute that the
 * schema reader knows. IsValid only answers yes or no. GetErrorMessage repeats the same checks and
 * returns a localized message for the first check that fails, or an empty string when all pass.
 * Both methods query the schema reader on every call.
 */
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{    
    public class SPSObjectBoundValidator
    {
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(SPSObjectBoundValidator));

        /// <summary>
        /// Returns false for an empty class or attribute name, for a class the schema does not
        /// know, or for an attribute missing from that class.
        /// </summary>
        public static bool IsValid(ISPSAttributeControl boundControl)
        {
            if (string.IsNullOrEmpty( boundControl.SpsClass )
                || string.IsNullOrEmpty( boundControl.SpsAttribute ))
            {
                return false;
            }

            if (!SPSDataEngineSchemaReader.ClassExists( boundControl.SpsClass ))
            {
                return false;
            }
			SPSReaderAttributeCollection attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection( boundControl.SpsClass );

			if (!attributeCollection.Contains( boundControl.SpsAttribute ))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The checks run in this order: empty attribute, empty class, unknown class, unknown
        /// attribute. A control with both names empty therefore reports AttributeNameIsEmpty. The
        /// id, and for the schema failures the class and attribute names, are passed as format
        /// arguments.
        /// </summary>
        public static string GetErrorMessage(string id, ISPSAttributeControl boundControl)
        {
            if (string.IsNullOrEmpty( boundControl.SpsAttribute ))
            {
                return _resource.GetTypeString("AttributeNameIsEmpty", id);
            }

            if (string.IsNullOrEmpty( boundControl.SpsClass ))
            {                
                return _resource.GetTypeString("ClassNameIsEmpty", id);
            }

            if (!SPSDataEngineSchemaReader.ClassExists( boundControl.SpsClass ))
            {
                return _resource.GetTypeString("FailedToGetClass", id, boundControl.SpsClass, boundControl.SpsAttribute);
            }

			SPSReaderAttributeCollection attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection( boundControl.SpsClass );

			if (!attributeCollection.Contains( boundControl.SpsAttribute ))
            {
                return _resource.GetTypeString("FailedToGetAttribute", id, boundControl.SpsClass, boundControl.SpsAttribute);
            }

            return string.Empty;
        }
    }
}
