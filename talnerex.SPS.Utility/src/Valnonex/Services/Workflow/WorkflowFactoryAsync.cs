using System;
using System.ServiceModel;
using talnerex.SPS.Config;
using Valnonex.ServiceRepository.Contracts;

namespace Valnonex.Services.Workflow
{
    /// <summary>
    /// Starts instances of one workflow (by name) through its one-way activation endpoint on the
    /// workflow host; the instance then runs on its own. The host's base address is the setting
    /// talnerex.SPS.WorkflowEngine-activationBaseAddress (this machine when not set); each
    /// workflow is served at base address + "/" + workflow name.
    /// </summary>
    public class WorkflowFactoryAsync
    {
        internal const string BaseAddressSetting = "talnerex.SPS.WorkflowEngine-activationBaseAddress";
        internal const string DefaultBaseAddress = "http://localhost/WorkflowActivation";

        private readonly string _workflowName;

        public WorkflowFactoryAsync(string workflowName)
        {
            if (string.IsNullOrEmpty(workflowName))
                throw new ArgumentNullException(nameof(workflowName));
            _workflowName = workflowName;
        }

        public string WorkflowName
        {
            get { return _workflowName; }
        }

        public Uri ActivationAddress
        {
            get
            {
                var baseAddress = Provider.Settings.GetString(BaseAddressSetting, DefaultBaseAddress);
                if (string.IsNullOrWhiteSpace(baseAddress))
                    baseAddress = DefaultBaseAddress;
                return new Uri(baseAddress.TrimEnd('/') + "/" + Uri.EscapeDataString(_workflowName));
            }
        }

        /// <summary>
        /// Starts a new instance with the given arguments and related objects; a failure to
        /// reach the workflow host is thrown to the caller.
        /// </summary>
        public void StartWorkflow(WorkflowArgument[] arguments, ObjectReference[] relatedObjects = null)
        {
            var factory = new ChannelFactory<IWorkflowActivationAsync>(new BasicHttpBinding(), new EndpointAddress(ActivationAddress));
            var channel = factory.CreateChannel();
            try
            {
                channel.StartWorkflow(arguments ?? new WorkflowArgument[0], relatedObjects ?? new ObjectReference[0]);
                ((IClientChannel)channel).Close();
                factory.Close();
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
