/*
 * Wraps an array of category tags, each holding a name and a Guid id.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CategoriesTagsResult
    {
        public CategoryTag[] Tags { set; get; }
    }
}
