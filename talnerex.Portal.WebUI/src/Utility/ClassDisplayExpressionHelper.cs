/*
 * Reads the "DisplayExpression" meta-information of a data-engine class through the schema reader,
 * looked up either by class name or by class ID. Both lookups are static, so the empty constructor
 * is not needed to call them.
 */
using System;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.WebUI.Utility
{
    public class ClassDisplayExpressionHelper
    {
        
        public ClassDisplayExpressionHelper()
        {
        }


        public static string GetDisplayExpressionByClassName(string className)
        {
            return SPSDataEngineSchemaReader.ClassGetMetaInfo(
                                                     className,
                                                     "DisplayExpression"
                                                  );
        }

        public static string GetDisplayExpressionByClassID(Guid classID)
        {
            return SPSDataEngineSchemaReader.ClassGetMetaInfo(
                                                     classID,
                                                     "DisplayExpression"
                                                  );
        }

    }
}
