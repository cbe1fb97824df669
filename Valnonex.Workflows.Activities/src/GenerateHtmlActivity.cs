/*
 * Renders the Source resource descriptor into a string through the object reference processor and
 * writes it to the Html output. The processor is created before the context scope is opened, while
 * the rendering itself runs inside the scope.
 */
using System.ComponentModel;
using System.Activities;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Activities.Common.Data;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Create Html")]
    public class GenerateHtmlActivity : ObjectReferenceActivity
    {
        [RequiredArgument]
        [Category("Input")]
        public ResourceDescriptor Source { get; set; }

        [RequiredArgument]
        [Category("Output")]
        public OutArgument<string> Html { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);

            IExtensionExecutor extentionExecutor = context.GetExtension<IExtensionExecutor>();
            using (IWorkflowContextScope scope = extentionExecutor.CreateContextScope(context))
            {
                this.Html.Set(context, processor.GenerateStringFromResourceDescriptor(this.Source, "Source", false));
            }
        }
    }
}
