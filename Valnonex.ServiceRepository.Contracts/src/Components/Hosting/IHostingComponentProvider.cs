/*
 * Looks up a hosting component by its name, or one of its versions by name and Version.
 */
using System;

namespace Valnonex.ServiceRepository.Contracts.Components.Hosting
{
	public interface IHostingComponentProvider
	{
		HostingComponent GetComponent(string name);

		HostingComponentVersion GetComponentVersion(string name, Version version);
	}
}
