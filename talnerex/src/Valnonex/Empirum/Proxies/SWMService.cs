/*
 * Forwards software management calls (packages, classes, the package lookup for WMI calls, tool
 * requests and reinstalls) to a remote ISWMService channel. GetChannel re-runs Init, which
 * re-reads Client's SWMService, whenever the cached channel is null or not Opened, and requests
 * are passed on without null checks.
 */
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.Core;

namespace Valnonex.Empirum.Proxies
{
	using System.ServiceModel;

	public partial class SWMService : Api.Service.Core.ISWMService
	{
		#region Connection managment

		/// <summary>
		/// Cached channel, reused across calls until its state leaves Opened.
		/// </summary>
		private Valnonex.Empirum.Api.Service.Core.ISWMService channel;

		private Valnonex.Empirum.Api.Service.Core.ISWMService GetChannel()
		{
			// attemp to reconnect when channel ist not initialized or is offline
			if (channel == null || (channel as ICommunicationObject).State != CommunicationState.Opened)
				Init();

			return channel;
		}

		/// <summary>
		/// Connects to the Empirum Play Server.
		/// </summary>
		public void Init()
		{
			// Only reassigns the reference; nothing is opened or closed here.
			channel = Client.SWMService;
		}

		#endregion Connection managment

		public Api.Service.Core.SoftwarePackageResponse GetSoftwarePackages(Api.Service.Core.SoftwarePackageRequest Request)
		{
			return GetChannel().GetSoftwarePackages(Request);
		}
		public Api.Service.Core.SoftwareClassResponse GetSoftwareClasses(Api.Service.Core.SoftwareClassRequest Request)
		{
			return GetChannel().GetSoftwareClasses(Request);
		}
		public Api.Service.Core.WMISoftwarePackageResponse GetSoftwarePackageForWMICall(Api.Service.Core.WMISoftwarePackageRequest Request)
		{
			return GetChannel().GetSoftwarePackageForWMICall(Request);
		}
		public Api.Service.Core.RequestToolResponse RequestTool(Api.Service.Core.RequestToolRequest Request)
		{
			return GetChannel().RequestTool(Request);
		}


		/// <summary>
		/// Uses the Core request and response types through the using directive instead of spelling
		/// out the namespace like the methods above.
		/// </summary>
		public ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest Request)
		{
			return GetChannel().ReinstallSoftware(Request);
		}
	}

    /// <summary>
    /// Extensions for SWMService
    /// </summary>
    public static class SWMServiceExtensions
    {
    }
}
