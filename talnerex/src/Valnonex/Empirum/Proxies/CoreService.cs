using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using Valnonex.Common;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.AdminService;
using Valnonex.Empirum.Api.Service.AdminService.Activation;
using Valnonex.Empirum.Api.Service.Core;


namespace Valnonex.Empirum.Proxies
{
	using Valnonex.Empirum.Instrumentation.ElapsedTime;
	using Valnonex.Empirum.Instrumentation.EventLog;
	using System;

    /// <summary>
    /// Represents the CoreService of Empirum Play Server.
    /// </summary>
    partial class CoreService : Valnonex.Empirum.Api.Service.Core.ICoreService
	{
		#region Connection managment

		private Valnonex.Empirum.Api.Service.Core.ICoreService channel;
		private Action backupChannelLatestRelease;
		private bool reconnectToPreviousReleaseIfChannelIsOffline = false;
#if DEBUG
        public 
#endif
        Api.Service.Core.ICoreService GetChannel()
		{
			if ((channel as ICommunicationObject).State != CommunicationState.Opened)
				Init();

			return channel;
		}

		public Action BackupChannelIfChannelIsOffline()
		{
			if (backupChannelLatestRelease == null)
			{
				lock (this)
				{
					if (backupChannelLatestRelease == null)
					{
						var currentChannel = channel;
						backupChannelLatestRelease = () =>
						{
							channel = currentChannel;
						};
					}
				}
			}

			return backupChannelLatestRelease = backupChannelLatestRelease ?? new Action(() =>
			{
				// Backup channel ref if channel ist not already backuped or backuped channel was released
				if (backupChannelLatestRelease == null)
				{


					var currentChannel = channel;
					backupChannelLatestRelease = () =>
					{
						channel = currentChannel;
					};
				}
			});
		}

		/// <summary>
		/// Connects to the Empirum Play Server.
		/// </summary>
		public void Init()
		{
			channel = Client.CoreService;
		}
		#endregion Connection managment

		public SoftwarePackageResponse GetSoftwarePackages
			(SoftwarePackageRequest Request)
		{
			return GetChannel().GetSoftwarePackages(Request);
		}

		public SoftwareClassResponse GetSoftwareClasses
			(SoftwareClassRequest Request)
		{
			return GetChannel().GetSoftwareClasses(Request);
		}

		public ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest Request)
		{
			return GetChannel().ReinstallSoftware(Request);
		}
    }

    /// <summary>
    /// Extensions for CoreService
    /// </summary>
    public static class CoreServiceExtensions
    {
    }

}
