/*
 * Wraps the core service's software-management operations. Each public method fills a request
 * object and sends it through the inherited GetResponse, which attaches the shared session context
 * and turns ServiceFault replies into EmpirumException with a localized message. It then returns a
 * value taken from the response. Install and uninstall calls return the server's tracking ID,
 * which a caller can later pass to GetTaskStatus and DeleteTask to follow or remove the task. The
 * binding, the core client and the session context are all set up by the base class, and this
 * class only calls into them.
 */
using System;
using System.ServiceModel;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.Core;
using Valnonex.Resources;

using Logger = talnerex.SPS.Instrumentation.Logger;
using TaskStatus = Valnonex.Empirum.Api.Service.TaskStatus;
using ResponseStatusCode = Valnonex.Empirum.Api.Service.ResponseStatusCode;

namespace talnerex.Empirum.Api.Service.V12Sp1
{
    public class ServiceWrapperCore : ServiceWrapperBase, IServiceWrapperCore
    {
        protected EndpointAddress _endPointSWM = null;

        /// <summary>
        /// Adds nothing to the base constructor, which builds the binding, the core client and the
        /// session context before any method here can run.
        /// </summary>
        public ServiceWrapperCore(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
            
        }

        #region Software Management

        public string InstallSoftwareForClient(int clientId, string softwareId, string softwareClassId, int templateId)
        {
            var request = new ClientInstallRequest();
            request.ClientID = clientId;
            request.SoftwareID = softwareId;
            request.SoftwareClassID = softwareClassId;
            request.ERTemplateID = templateId;

            // The localized string only becomes the exception text if the service answers with a
            // ServiceFault; on success the returned tracking ID is what GetTaskStatus and
            // DeleteTask expect as taskId.
            var response =
                GetResponse<ClientInstallRequest, ClientInstallResponse>(CoreService.InstallSoftwareForClient, request,
                    GRM.GetString(typeof(IServiceWrapperCore), "InstallSoftwareForClient"));
            return response.TrackingID;
        }

        public string InstallSoftwareForUser(int userId, string softwareId)
        {
            var request = new UserInstallRequest();
            request.UserID = userId;
            // The user request takes an array of software IDs, so the single ID is wrapped in a
            // one-element array and exactly one package is requested.
            request.SoftwareIDs = new string[] {softwareId};

            var response =
                GetResponse<UserInstallRequest, UserInstallResponse>(CoreService.InstallSoftwareForUser, request,
                    GRM.GetString(typeof(IServiceWrapperCore), "InstallSoftwareForUser"));
            return response.TrackingID;
        }

        public void ReinstallClient(int clientId)
        {
            var request = new ClientReinstallRequest();
            request.ClientID = clientId;

            // The response is discarded: success is signalled only by the absence of an
            // EmpirumException.
            GetResponse<ClientReinstallRequest, ClientReinstallResponse>(CoreService.ReinstallClient, request,
                GRM.GetString(typeof(IServiceWrapperCore), "FailedtoReinstallComputer"));
        }

        public string UninstallSoftwareForClient(int clientId, string softwareId, string softwareClassId, int templateId)
        {
            var request = new ClientUninstallRequest();
            request.ClientID = clientId;
            request.SoftwareID = softwareId;
            request.SoftwareClassID = softwareClassId;
            request.ERTemplateID = templateId;

            var response =
                GetResponse<ClientUninstallRequest, ClientUninstallResponse>(CoreService.UninstallSoftwareForClient,
                    request, GRM.GetString(typeof(IServiceWrapperCore), "UninstallSoftwareForClient"));
            return response.TrackingID;
        }

        public string UninstallSoftwareForUser(int userId, string softwareId)
        {
            var request = new UserUninstallRequest();
            request.UserID = userId;
            // Same one-element array as the user install, so only this one package is targeted.
            request.SoftwareIDs = new string[] {softwareId};

            var response =
                GetResponse<UserUninstallRequest, UserUninstallResponse>(CoreService.UninstallSoftwareForUser, request,
                    GRM.GetString(typeof(IServiceWrapperCore), "UninstallSoftwareForUser"));
            return response.TrackingID;
        }

        public ServiceTaskStatus GetTaskStatus(string taskId)
        {
            var request = new GetTaskStatusRequest();
            request.TaskID = taskId;
            var response =
                GetResponse<GetTaskStatusRequest, GetTaskStatusResponse>(CoreService.GetTaskStatus, request,
                    GRM.GetString(typeof(IServiceWrapperCore), "FailedtoGetTaskStatus"));

            TaskStatus taskStatus;

            // Maps the core enum onto the API enum member by member; any value outside these five
            // raises ArgumentOutOfRangeException instead of being reported as Unknown.
            switch (response.Status.StatusCode)
            {
                case (Valnonex.Empirum.Api.Service.Core.TaskStatus.Unknown):
                    taskStatus = TaskStatus.Unknown;
                    break;
                case (Valnonex.Empirum.Api.Service.Core.TaskStatus.Running):
                    taskStatus = TaskStatus.Running;
                    break;
                case (Valnonex.Empirum.Api.Service.Core.TaskStatus.Finished):
                    taskStatus = TaskStatus.Finished;
                    break;
                case (Valnonex.Empirum.Api.Service.Core.TaskStatus.Failed):
                    taskStatus = TaskStatus.Failed;
                    break;
                case (Valnonex.Empirum.Api.Service.Core.TaskStatus.Cancelled):
                    taskStatus = TaskStatus.Cancelled;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // ErrorText and FinishTime are passed through exactly as the service returned them;
            // only the status enum is translated.
            return new ServiceTaskStatus(response.Status.ErrorText, response.Status.FinishTime, taskStatus);
        }

        public ResponseStatusCode DeleteTask(string taskId)
        {
            var request = new DeleteTaskRequest();
            request.TaskID = taskId;
            // FinishTime is stamped with this machine's local clock (DateTime.Now), not UTC.
            request.FinishTime = DateTime.Now;
            var response =
                GetResponse<DeleteTaskRequest, DeleteTaskResponse>(CoreService.DeleteTask, request,
                    GRM.GetString(typeof(IServiceWrapperCore), "FailedtoDeleteTask"));
            ResponseStatusCode code;

            // Only Success, BadRequest and ServerError are mapped, and any other code throws
            // ArgumentOutOfRangeException, so a returned value is always one of those three.
            switch (response.StatusCode)
            {
                case Valnonex.Common.ResponseStatusCode.Success:
                    code = ResponseStatusCode.Success;
                    break;
                case Valnonex.Common.ResponseStatusCode.BadRequest:
                    code = ResponseStatusCode.BadRequest;
                    break;
                case Valnonex.Common.ResponseStatusCode.ServerError:
                    code = ResponseStatusCode.ServerError;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            return code;
        }

        #endregion
    }
}
