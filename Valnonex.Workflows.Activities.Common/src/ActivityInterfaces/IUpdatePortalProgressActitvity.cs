/*
 * Declares an activity contract exposing a workflow input argument of type VisualizationStep.
 */
namespace Valnonex.Workflows.Activities.Common.ActivityInterfaces
{
    using System.Activities;
    using Valnonex.Workflows.Activities.Common.Data;

    public interface IUpdatePortalProgressActitvity
    {
        InArgument<VisualizationStep> ProcessStep { get; set; }
    }
}
