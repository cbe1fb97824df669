/*
 * Pairs a tag name with its Guid id; CategoriesTagsResult and KbArticleSolutionDetailsResult
 * return arrays of these.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CategoryTag
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}
