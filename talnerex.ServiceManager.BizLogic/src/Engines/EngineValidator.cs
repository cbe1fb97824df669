/*
 * Checks with the license provider from the container whether the named service-management license
 * is present.
 */
using Valnonex.Contracts.Platform.Licensing;
using Valnonex.Hosting.Contracts;

namespace talnerex.ServiceManager.BizLogic.Engines
{
	public static class EngineValidator
	{
		public static bool IsSvmCertificateValid()
		{
			ILicenseProvider licenseProvider = ContainerFactory.Resolver.Get<ILicenseProvider>();
			return licenseProvider.IsLicensed("m42ServiceManagementPlatform");
		}
	}
}
