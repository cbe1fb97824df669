/*
 * Wraps the software management service: it lists software packages and software classes page by
 * page, and asks the service to reinstall software on a client. The SWMServiceClient is built once
 * in the constructor with credentials already set. Open and Close then handle the base connection
 * first and this client second. The listing methods do not open anything themselves, so Open must
 * be called before them. ReinstallSoftware retries once, treating the ID as a software class, when
 * the service reports that the software does not exist.
 */
using System;
using System.ServiceModel;
using Valnonex.Common;
using Valnonex.Resources;
using talnerex.SPS.Instrumentation;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.Core;

namespace talnerex.Empirum.Api.Service.V12Sp1
{
    public class ServiceWrapperSWM : ServiceWrapperSequence, IServiceWrapperSWM
    {
        private SWMServiceClient _swmService;

        /// <summary>
        /// The client is created only here, with its address taken from the connection info's
        /// protocol, host and port and the fixed SWM service path.
        /// </summary>
        public ServiceWrapperSWM(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
            var endpoint = string.Format("{0}://{1}:{2}/Services/Valnonex.SWMService/SWMService", ConnectionInfo.Protocol, ConnectionInfo.Host, ConnectionInfo.Port);
            _swmService = new SWMServiceClient(Binding, new EndpointAddress(endpoint));
            // Credentials are set before any Open, because a WCF client's credentials cannot be
            // changed once it is opened.
            SetClientCredentials(_swmService.ClientCredentials);
        }

        public override void Open()
        {
            // The base connection is opened before the SWM client.
            base.Open();
            _swmService.Open();
        }

        public override void Close()
        {
            base.Close();
            if (_swmService != null)
            {
                // Close on a faulted WCF client throws, so a faulted client is aborted. Any other
                // state is closed normally, and the field is kept.
                if (_swmService.State == CommunicationState.Faulted)
                {
                    _swmService.Abort();
                }
                else
                {
                    _swmService.Close();
                }
            }
        }


        #region IServiceWrapperSWM Members

        public System.Collections.Generic.IList<ISoftwarePackage> GetSoftwarePackage(int currentRow)
        {
            // No Open here, so the wrapper must already be open. The row follows
            // ServiceWrapperSequence's cursor rules for SoftwarePackageRequest.
            SoftwarePackageResponse response = GetResponse<SoftwarePackageRequest, SoftwarePackageResponse>(
                    _swmService.GetSoftwarePackages, currentRow,
                    GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoGetSoftwarePackage"));
            return response.SoftwarePackages;
        }

        public System.Collections.Generic.IList<ISoftwareClass> GetSoftwareBundle(int currentRow)
        {
            // Software bundles are read through the GetSoftwareClasses operation and paged under
            // SoftwareClassRequest.
            SoftwareClassResponse response = GetResponse<SoftwareClassRequest, SoftwareClassResponse>(
                    _swmService.GetSoftwareClasses, currentRow,
                    GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoGetSoftwareBundle"));
            return response.SoftwareClasses;
        }

        public string ReinstallSoftware(int clientId, string softwareId)
        {
            var request = new ReinstallSoftwareRequest
            {
                ClientID = clientId,
                SoftwareID = softwareId,
                DistCommand = 99,
            };
            ReinstallSoftwareResponse response;
            try
            {
                // The built request is passed instead of a row number, so no paging cursor is
                // involved. The catch below expects a failure to arrive as an EmpirumException
                // wrapping the service fault.
                response = GetResponse<ReinstallSoftwareRequest, ReinstallSoftwareResponse>(
                    _swmService.ReinstallSoftware, request,
                    GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoReinstallSoftware"));
            }
            catch (EmpirumException e)
            {
                // Only this exact fault text triggers the fallback, compared case-insensitively
                // under the current culture. Every other failure is rethrown.
                if (e.InnerException is FaultException<ServiceFault> && ((FaultException<ServiceFault>)e.InnerException).Detail.Message.Equals("Software(-class) doesn't exist", StringComparison.CurrentCultureIgnoreCase))
                {
                    Logger.Info($"SoftwareID {softwareId} not found, SoftwareClassID will be used instead");
                    // The same request object is reused: its software ID is cleared and the
                    // caller's ID is sent as a software class ID instead.
                    request.SoftwareID = null;
                    request.SoftwareClassID = softwareId;
                    // The retry is not inside the try, so a second failure propagates to the
                    // caller as is.
                    response = GetResponse<ReinstallSoftwareRequest, ReinstallSoftwareResponse>(
                    _swmService.ReinstallSoftware, request,
                    GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoReinstallSoftware"));
                }
                else
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
            // The tracking ID comes from whichever attempt succeeded.
            return response.TrackingID;
        }

        #endregion
    }
}
