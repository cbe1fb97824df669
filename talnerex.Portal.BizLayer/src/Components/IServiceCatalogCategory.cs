using System;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;

namespace talnerex.Portal.BizLayer.Components
{
	/// <summary>
	/// Catalog categories visible to a user; implemented by ServiceCategory.
	/// </summary>
	public interface IServiceCatalogCategory
	{
		CatalogCategoryResponse GetUserCategories(Guid userId);

		CatalogCategoryResponse GetUserCategories(Guid userId, Guid portfolioId);
	}
}
