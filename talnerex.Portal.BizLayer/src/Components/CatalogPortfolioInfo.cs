/*
 * Holds a named, ranked portfolio with a currency and its item entries.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    public class CatalogPortfolioInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Ranking { get; set; }
        public Currency Currency { get; set; }
        public List<CatalogPortfolioItemInfo> Items { get; set; }

        public CatalogPortfolioInfo()
        {
            // An empty list lets callers add items without a null check, though the public setter
            // can still replace it, even with null.
            Items = new List<CatalogPortfolioItemInfo>();
        }
    }
}
