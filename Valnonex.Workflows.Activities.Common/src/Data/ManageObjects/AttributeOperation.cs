/*
 * Three choices for an attribute: None, Update or Clear.
 */
namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public enum AttributeOperation
    {
        None,
        Update,
        Clear
    }
}
