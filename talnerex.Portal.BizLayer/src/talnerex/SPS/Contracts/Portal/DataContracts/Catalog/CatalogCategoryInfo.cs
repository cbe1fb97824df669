/*
 * Holds a category node whose children live in a private list: AddChildCategory appends to it in
 * place, while the serialized ChildCategories array is copied in and out of that list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// A service category of the catalog and its child categories.
    /// </summary>
    [DataContract]
    public class CatalogCategoryInfo
    {
        private List<CatalogCategoryInfo> _childCategories = new List<CatalogCategoryInfo>();

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }

        [DataMember]
        public CatalogCategoryInfo[] ChildCategories
        {
            // Returns a fresh copy, so changes to the returned array do not reach this category;
            // add children through AddChildCategory instead.
            get { return _childCategories.ToArray(); }
            // Setting null stores an empty list rather than null.
            set { _childCategories = new List<CatalogCategoryInfo>(value ?? new CatalogCategoryInfo[0]); }
        }

        public void AddChildCategory(CatalogCategoryInfo category)
        {
            _childCategories.Add(category);
        }
    }
}
