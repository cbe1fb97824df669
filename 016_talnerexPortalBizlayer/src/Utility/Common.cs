using System;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;

namespace talnerex.Portal.BizLayer.Utility
{
    /// <summary>
    /// Small lookups the portal business layer shares.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The user as the schema displays users (the user class's display expression); empty
        /// for no user.
        /// </summary>
        public static string GetUserDisplayExpression(this Guid userId)
        {
            if (userId == Guid.Empty)
            {
                return string.Empty;
            }
            string displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(PortalConsts.UserClassBase, "DisplayExpression");
            return ClassReader.GetValue(PortalConsts.UserClassBase, userId, displayExpression) as string ?? string.Empty;
        }

        public static string GetCurrentUserDisplayString()
        {
            return GetUserDisplayExpression(SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);
        }
    }
}
