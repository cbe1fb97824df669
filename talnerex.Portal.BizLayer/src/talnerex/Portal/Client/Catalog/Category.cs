/*
 * Builds a serializable category tree for the portal pages, either as a bare node from an id and
 * name or by copying a CatalogCategoryInfo and all its descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;

namespace talnerex.Portal.Client.Catalog
{
    /// <summary>
    /// A catalog category as the portal pages show it: name, image and the child categories.
    /// </summary>
    [Serializable]
    public class Category
    {
        public Category(Guid id, string name)
        {
            Id = id;
            Name = name;
            Children = new List<Category>();
        }

        public Category(CatalogCategoryInfo info)
            : this(info.Id, info.Name)
        {
            ImageUrl = info.ImageUrl;
            // Replaces the empty list set by the chained constructor; each child goes through this
            // same constructor, so the whole subtree is copied when the object is built.
            Children = info.ChildCategories.Select(child => new Category(child)).ToList();
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public string ImageUrl { get; private set; }

        public List<Category> Children { get; private set; }
    }
}
