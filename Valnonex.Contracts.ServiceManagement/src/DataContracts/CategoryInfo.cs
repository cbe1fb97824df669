/*
 * Extends TemplateInfo with integer Impact and Urgency values for a category.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CategoryInfo : TemplateInfo
    {
        public int Impact { set; get; }
        public int Urgency { set; get; }
    }
}
