/*
 * Stub software management service: the package and class queries always return one filled item,
 * and reinstall issues a tracking ID recorded in CoreService.trackingIds or raises a typed fault.
 */
using Valnonex.Empirum.Api.Service.Core;
using Valnonex.Empirum.Api.Service.Inventory;
using System;

namespace talnerex.Empirum.Api.ServiceTestStubs
{
	public class SWMService : ISWMService
	{
		public SoftwarePackageResponse GetSoftwarePackages(SoftwarePackageRequest Request)
		{
			var resp = new SoftwarePackageResponse();

			// No end condition, unlike the inventory stub: each call returns one more row, with
			// LastID one above the request's.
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
			try
			{
				//request which will result in error
				if (Request.ClientID == 0 && Request.SoftwareID == "0") throw new System.ServiceModel.FaultException("Error");

				// Reaching here means the request is not the ClientID 0 and SoftwareID "0" error
				// case.
				var resp = new ReinstallSoftwareResponse();
				// Locking the shared collection serializes ID registration across concurrent
				// calls.
				lock (CoreService.trackingIds)
				{
					var trackingId = Guid.NewGuid().ToString();
					CoreService.trackingIds.Add(trackingId, CoreService.ErrorCode.NoError);
					resp.TrackingID = trackingId;
					resp.StatusCode = Valnonex.Common.ResponseStatusCode.Success;
				}
				return resp;
			}
			catch (Exception ex)
			{
				//This is for the fault
				var fault = new Valnonex.Common.ServiceFault();
				// Any exception from the try block, the deliberate one included, leaves as
				// FaultException<ServiceFault> with the original message, so the error case
				// reaches the client as a typed fault reading "Error".
				fault.Message = ex.Message;
				throw new System.ServiceModel.FaultException<Valnonex.Common.ServiceFault>(fault);
			}
		}
	}
}
