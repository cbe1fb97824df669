using System;
using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Services.Workflow;

namespace Valnonex.Services.Client
{
    /// <summary>
    /// Starts instances of one workflow (by name) through its request-reply activation endpoint
    /// (IWorkflowActivation) and returns the new instance's id. Same address as WorkflowFactoryAsync:
    /// the setting talnerex.SPS.WorkflowEngine-activationBaseAddress + "/" + workflow name.
    /// </summary>
    public class WorkflowFactory
    {
        private readonly WorkflowFactoryAsync _address;

        public WorkflowFactory(string workflowName)
        {
            _address = new WorkflowFactoryAsync(workflowName);
        }

        public Guid StartWorkflow(WorkflowArgument[] arguments, ObjectReference[] relatedObjects = null)
        {
            var factory = new ChannelFactory<IWorkflowActivation>(new BasicHttpBinding(), new EndpointAddress(_address.ActivationAddress));
            var channel = factory.CreateChannel();
            try
            {
                Guid instanceId = channel.StartWorkflow(arguments ?? new WorkflowArgument[0], relatedObjects ?? new ObjectReference[0]);
                ((IClientChannel)channel).Close();
                factory.Close();
                return instanceId;
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
