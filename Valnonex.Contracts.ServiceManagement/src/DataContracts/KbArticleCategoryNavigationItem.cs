/*
 * Node of a category navigation tree. Each item holds its children directly and also refers back
 * to its parent through a nullable ParentId.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class KbArticleCategoryNavigationItem
    {
        public Guid? ParentId { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        public Guid NodeId { get; set; }
        public IEnumerable<KbArticleCategoryNavigationItem> Children { get; set; }
    }
}
