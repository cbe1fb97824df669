/*
 * Groups a service URI with the implementation and contract types that ServiceRunner passes to
 * ServiceHost and AddServiceEndpoint.
 */
using System;

namespace talnerex.Empirum.Api.ServiceTestStubs
{
	public struct TestServiceDescriptor
	{
		public string BaseAddress;
		public Type ImplementationType;
		public Type InterfaceType;

		public TestServiceDescriptor(string baseAddress, Type implementationType, Type interfaceType)
		{
			this.BaseAddress = baseAddress;
			this.ImplementationType = implementationType;
			this.InterfaceType = interfaceType;
		}
	}
}
