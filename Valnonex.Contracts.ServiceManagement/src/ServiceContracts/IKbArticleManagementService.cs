/*
 * Declares knowledge-base article calls with no WCF attributes. They cover creating articles from
 * activity ids, general and portal searches, a check on a string, solution details by id or by
 * request object, category and tag lookups, localized variants, and a cache reset.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using DataContracts.SearchTickets;
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;

	public interface IKbArticleManagementService
	{
		void CreateKbArticleForClosedActivities(Guid[] activityObjectIds);
		KbArticleSearchResult Search(KbArticleSearchRequest data);
		KbArticleSearchPortalResult SearchInPortal(KbArticleSearchPortalRequest data);
		KbArticleCheckResult Check(string data);
		KbArticleSolutionDetailsResult GetSolutionDetails(Guid id);
		KbArticleSolutionDetailsResult GetSolutionDetails(SolutionDetailsRequest req);

		CategoriesTagsResult GetCategoriesTags(Guid[] ids);

		IEnumerable<KbArticleCategoryNavigationItem> GetKbArticleCategories();

		KBLocalizedArticlesResult GetKbLocalizedArticles(Guid id);

		void ClearCache();
	}
}
