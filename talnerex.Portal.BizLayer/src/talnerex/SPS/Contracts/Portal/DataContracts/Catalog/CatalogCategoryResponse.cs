using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// The root categories a user may order from, each with its children.
    /// </summary>
    [DataContract]
    public class CatalogCategoryResponse
    {
        private List<CatalogCategoryInfo> _categories = new List<CatalogCategoryInfo>();

        [DataMember]
        public CatalogCategoryInfo[] Categories
        {
            get { return _categories.ToArray(); }
            set { _categories = new List<CatalogCategoryInfo>(value ?? new CatalogCategoryInfo[0]); }
        }

        public void AddCategory(CatalogCategoryInfo category)
        {
            _categories.Add(category);
        }
    }
}
