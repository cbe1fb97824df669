/*
 * Concrete fragment that adds nothing to BaseFragment. AddFragments lists these.
 */
namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public class SingleFragment : BaseFragment
    {
    }
}
