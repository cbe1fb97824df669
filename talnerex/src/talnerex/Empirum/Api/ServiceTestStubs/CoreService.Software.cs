/*
 * Test stub replies for the core service's software calls: the package and class queries each
 * return one item filled by reflection, and reinstall returns nothing.
 */
using Valnonex.Empirum.Api.Service.Core;
using talnerex.Empirum.Api.Service.Core;

namespace talnerex.Empirum.Api.ServiceTestStubs
{
	partial class CoreService : Valnonex.Empirum.Api.Service.Core.ICoreService
	{
        public SoftwarePackageResponse GetSoftwarePackages(SoftwarePackageRequest Request)
		{
			var resp = new SoftwarePackageResponse();

			// There is no end condition, so every call returns one row; a request with LastID 4
			// gets back LastID 5 and FetchedRows 1.
			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new SoftwarePackage();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);

			resp.SoftwarePackages = new SoftwarePackage[] { item };
			return resp;
		}

		public SoftwareClassResponse GetSoftwareClasses(SoftwareClassRequest Request)
		{
			var resp = new SoftwareClassResponse();

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new SoftwareClass();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);

			resp.SoftwareClasses = new SoftwareClass[] { item };
			return resp;
		}

		public ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest Request)
		{
			// Returns null instead of a response object.
			return null;
		}
	}
}
