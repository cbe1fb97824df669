/*
 * Test stub for the core service that returns canned answers. GetClients pages out one fixed
 * client per call until LastID reaches 10. GetClientID accepts only the domain "Domain".
 * ReinstallClient and GetTaskStatus share the static trackingIds map, so a reinstall's tracking ID
 * reports Unknown, then Running, then Finished on successive polls. The other operations return
 * null.
 */
using System;
using System.Collections.Generic;

namespace talnerex.Empirum.Api.ServiceTestStubs {
    using Valnonex.Common;
    using Valnonex.Empirum.Api.Service.Core;

	public partial class CoreService : ICoreService {
		/// <summary>
		/// Maps each issued tracking ID to how often it has been polled; it is static, so it lives
		/// across service instances.
		/// </summary>
		internal static Dictionary<String , int> trackingIds = new Dictionary<String , int>();

		public CoreService() {
		}

		public GetClientsResponse GetClients(GetClientsRequest Request) {
			GetClientsResponse response = new GetClientsResponse();

			// Starting from LastID 0, calls return ten one-client pages with LastID 1 through 10,
			// and the eleventh call returns an empty page.
			if ( Request.LastID == 10 ) {
				response.FetchedRows = 0;
				response.Clients = new ClientInfo[] { };
				return response;
			}
			else {
				response.LastID = Request.LastID + 1;
				response.FetchedRows = 1;
				ClientInfo item = new ClientInfo();
				item.ClientID = 1;
				item.Domain = "Domain";
				item.InventoryID = "1";
				item.IsDomain = false;

				response.Clients = new ClientInfo[] { item };
				return response;
			}
		}

		public GetClientIDResponse GetClientID(GetClientIDRequest Request) {
			try {
				// The name "Name" is rejected too, and every failure reaches the caller as a
				// FaultException carrying the message.
				if ( Request.Domain != "Domain" || Request.Name == "Name" ) throw new Exception("Unknown user");

				GetClientIDResponse response = new GetClientIDResponse();
				response.ClientID = 1;
				return response;
			} catch ( Exception e ) {
				ServiceFault fault = new ServiceFault();
				fault.Message = e.Message;
				throw new System.ServiceModel.FaultException<ServiceFault>(fault);
			}
		}

		public DeviceTypeResponse GetDeviceTypes(DeviceTypeRequest Request) {
			DeviceTypeResponse response = new DeviceTypeResponse();
			response.DeviceTypes = new DeviceType[] { new DeviceType() , new DeviceType() , new DeviceType() };

			return response;
		}

		public ClientInstallResponse InstallSoftwareForClient(ClientInstallRequest Request) {
			return null;
		}

		public ClientUninstallResponse UninstallSoftwareForClient(ClientUninstallRequest Request) {
			return null;
		}

		public UserInstallResponse InstallSoftwareForUser(UserInstallRequest Request) {
			return null;
		}

		public UserUninstallResponse UninstallSoftwareForUser(UserUninstallRequest Request) {
			return null;
		}

		public ClientReinstallResponse ReinstallClient(ClientReinstallRequest Request) {
			ClientReinstallResponse response = new ClientReinstallResponse();
			// Each call adds a fresh Guid, so Add never meets a duplicate key.
			lock ( trackingIds ) {
				String id = Guid.NewGuid().ToString();
				trackingIds.Add(id , 0);
				response.TrackingID = id;
				response.StatusCode = ResponseStatusCode.Success;
			}

			return response;
		}

		public String GetClientToken(TokenRequest Request) {
			return null;
		}

		public GetTaskStatusResponse GetTaskStatus(GetTaskStatusRequest Request) {
			GetTaskStatusResponse response = new GetTaskStatusResponse();

			// A TaskID not issued by ReinstallClient makes the indexer throw KeyNotFoundException.
			int pollCount = trackingIds[Request.TaskID];

			// Poll 0 gives Unknown, poll 1 gives Running, and poll 2 and later give Finished.
			switch ( pollCount ) {
				case 0:
				response.StatusCode = ResponseStatusCode.Success;
				response.Status = new TaskStatusResult();
				response.Status.StatusCode = TaskStatus.Unknown;
				break;
				case 1:
				response.StatusCode = ResponseStatusCode.Success;
				response.Status = new TaskStatusResult();
				response.Status.StatusCode = TaskStatus.Running;
				break;
				default:
				response.StatusCode = ResponseStatusCode.Success;
				response.Status = new TaskStatusResult();
				response.Status.StatusCode = TaskStatus.Finished;
				break;
			}

			// The count rises after it is read, so the next poll moves to the next state.
			trackingIds[Request.TaskID] = pollCount + 1;
			return response;
		}

		public DeleteTaskResponse DeleteTask(DeleteTaskRequest Request) {
			return null;
		}

		public GetVariableValueResponse GetVariableValue(GetVariableValueRequest Request) {
			return null;
		}
	}
}
