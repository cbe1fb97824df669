using System;
using talnerex.ServiceManager.Common.DataContracts;

namespace talnerex.ServiceManager.Common
{
    /// <summary>
    /// Conditions on knowledge base articles (SVMKBArticleClassBase).
    /// </summary>
    public static class KBArticleHelper
    {
        /// <summary>
        /// The articles a user of the self-service portal may find: visible in the portal, not
        /// expired and, unless the audience check is skipped, in the user's audience (as quick
        /// calls are).
        /// </summary>
        public static string GetKBArticleBasicWhereExpression(Guid userId, bool skipAudienceCheck = false)
        {
            string where = $"{SVMConst.KBArticleClassBase.PropertyName.VisibleInSSP} = 1 AND T({SVMConst.KBArticleClassBase.SPSCommonFragmentName}).{SVMConst.KBArticleClassBase.PropertyName.State} <> {(int)CommonConstants.State.Expired}";
            return skipAudienceCheck ? where : where + " AND " + ActivityHelper.GetUserQuickCallsAudienceWhereExpression(userId);
        }
    }
}
