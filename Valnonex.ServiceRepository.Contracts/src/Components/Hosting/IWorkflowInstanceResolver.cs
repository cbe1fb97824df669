/*
 * Resolves a workflow instance id to the hosting component version it belongs to.
 */
using System;

namespace Valnonex.ServiceRepository.Contracts.Components.Hosting
{
	public interface IWorkflowInstanceResolver
	{
		HostingComponentVersion ResolveWorkflowVersion(Guid instanceId);
	}
}
