/*
 * Forwards activation, boot menu, command and client ID requests to a remote IClientService
 * channel and returns its responses unchanged. Each forwarding call first goes through GetChannel,
 * which calls Init to fetch the channel from the Client member's ClientService when the cached one
 * is missing or its communication state is not Opened, so callers need not call Init themselves.
 * Every forwarding method except GetActivationBootMenu throws ArgumentNullException before
 * touching the channel when the request is null. GetActivationService works apart from this and
 * returns the Client member's ActivationDetailsService without using the cached channel.
 */
using Valnonex.Common;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.AdminService;
using Valnonex.Empirum.Api.Service.AdminService.Activation;
using Valnonex.Empirum.Api.Service.Core;
using System;

namespace Valnonex.Empirum.Proxies
{
	using System.Runtime.Remoting.Messaging;
    using System.ServiceModel;

    /// <summary>
    /// Represents Client Service.
    /// </summary>
	public partial class ClientService : Valnonex.Empirum.Api.Service.AdminService.Activation.IClientService
    {
        /// <summary>
        /// Cached channel shared by all forwarding calls; it is null until the first GetChannel or
        /// Init call, and GetChannel replaces it whenever it finds it not Opened.
        /// </summary>
        private Api.Service.AdminService.Activation.IClientService channel;

        public Valnonex.Empirum.Api.Service.AdminService.Activation.IActivationDetailsService GetActivationService()
        {
            // Read straight from Client on each call; neither the cached channel nor its state
            // check is involved.
            return this.Client.ActivationDetailsService;
        }

		#region Connection managment

		/// <summary>
		/// Ensures that the connection to the Empirum Play Server is established.
		/// </summary>
		private Api.Service.AdminService.Activation.IClientService GetChannel()
		{
			// Attempt to reconnect when channel ist not initialized or is offline
			if (channel == null || (channel as ICommunicationObject).State != CommunicationState.Opened)
				Init();

			// Init only reassigns the field, so the returned channel is whatever Client supplies
			// and its state is not checked a second time.
			return channel;
		}

		/// <summary>
		/// Connects to the Empirum Play Server.
		/// </summary>
		public void Init()
		{
			// Overwrites any earlier channel reference without closing it.
			channel = Client.ClientService;
		}

		#endregion Connection managment

		/// <summary>
		/// Forwards the request as given, with no null check, so a null argument is passed on to
		/// the channel call.
		/// </summary>
		public ActivationBootMenuResponse GetActivationBootMenu(ActivationBootMenuRequest Request)
		{
			return GetChannel().GetActivationBootMenu(Request);
		}

		public ActivationResponse GetActivation(ActivationRequest request)
		{
			// Checked before GetChannel, so a null request throws without any reconnect through
			// Init.
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetActivation(request);
		}


		public ActivationResponse ActivateComputerInAdminServer(ActivationRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().ActivateComputerInAdminServer(request);
		}

		public DeleteActivationResponse DeactivateComputer(DeleteActivationRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().DeactivateComputer(request);
		}

		public CommandResponse AssignCommands(CommandRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().AssignCommands(request);
		}

		public CommandResponse GetCommands(CommandRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetCommands(request);
		}

		public CommandLogResponse LogCommands(CommandLogRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().LogCommands(request);
		}

		public CenterClientIDResponse GetCenterClientID(CenterClientIDRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetCenterClientID(request);
		}

		public ActionCPUlessResponse GetCPUlessClientInformation(ActionCPUlessRequest Request)
		{
			if (Request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetCPUlessClientInformation(Request);
		}

		public RenameDeviceResponse GetClientRename(RenameDeviceRequest Request)
		{
			if (Request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetClientRename(Request);
		}

		public ActivationBootMenuInfoResponse GetActivationBootMenuInfo(ActivationBootMenuInfoRequest Request)
		{
			if (Request == null)
			{
				throw new ArgumentNullException("request");
			}
			return (GetChannel().GetActivationBootMenuInfo(Request));
		}

		public ActivationBootMenuImageResponse GetActivationBootMenuImage(ActivationBootMenuImageRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetActivationBootMenuImage(request);
		}
		#region Old methodes not used in client anymore
		/// <summary>
		/// These three still forward through GetChannel with the same null check as the methods
		/// above.
		/// </summary>
		public BootStatusResponse GetBootStatus(BootStatusRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetBootStatus(request);
		}

		public MainBootStatusResponse GetMainBootStatus(MainBootStatusRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetMainBootStatus(request);
		}

		public ServerClientIDResponse GetServerClientID(ServerClientIDRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			return GetChannel().GetServerClientID(request);
		}
        #endregion
    }
}
