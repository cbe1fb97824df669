namespace Valnonex.Workflows.Activities.Common.ActivityInterfaces
{
    using Valnonex.Workflows.Activities.Common.Data;

    /// <summary>
    /// Use this interface to add support of email templates to activities.
    /// The concrete activity will contain properties Subject and Body of type ResourceDescriptor.
    /// The Email templates feature will support seamlessly your activity.
    /// </summary>
    public interface ISendEmailActivity
    {
        /// <summary>
        /// Templates read and write the body and subject through these descriptors, so implementing
        /// this interface is all an activity needs for template support.
        /// </summary>
        ResourceDescriptor Body { get; set; }
        ResourceDescriptor Subject { get; set; }
    }
}
