/*
 * Adds software package, software class and reinstall calls by keeping an extra WCF client for the
 * SWMService endpoint alongside the core client. The client is built on the inherited binding and
 * is opened and closed together with the base channel. Each call goes through GetResponse, so the
 * session context is attached and ServiceFault replies become EmpirumException. ReinstallSoftware
 * retries once, treating the same ID as a software class, when the first attempt faults.
 */
using System.Collections.Generic;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.V14SP1.SWMService;
using Valnonex.Resources;
using ReinstallSoftwareRequest = Valnonex.Empirum.Api.Service.V14SP1.SWMService.ReinstallSoftwareRequest;
using talnerex.Empirum.Api.Service.V12Sp1;
using talnerex.SPS.Instrumentation;

namespace talnerex.Empirum.Api.Service.V14Sp1
{
    public class ServiceWrapperSWM : ServiceWrapperSequence, IServiceWrapperSWM
    {
        private SWMServiceClient _swmService;

        public ServiceWrapperSWM(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
            var address = connectionInfo.Protocol + "://" + connectionInfo.Host + ":" + connectionInfo.Port +
                          "/Services/Valnonex.Empirum.SWM.EmpirumAPI.Service.SWMService/SWMService";
            _swmService = new SWMServiceClient(Binding, new System.ServiceModel.EndpointAddress(address));
            SetClientCredentials(_swmService.ClientCredentials);
        }

        public override void Open()
        {
            // The base Open runs first because it can rebuild the core client and the context
            // before this channel opens.
            base.Open();
            _swmService.Open();
        }

        public override void Close()
        {
            base.Close();

            if (_swmService != null)
            {
                if (_swmService.State != System.ServiceModel.CommunicationState.Faulted)
                    _swmService.Close();
                else
                    _swmService.Abort();
            }
        }

        public IList<ISoftwarePackage> GetSoftwarePackage(int currentRow)
        {
            // currentRow is passed where a SoftwarePackageRequest is expected, so it reaches the
            // service through that type's implicit conversion from int; the response's collection
            // is returned as is.
            var response = GetResponse<SoftwarePackageRequest, SoftwarePackageResponse>(_swmService.GetSoftwarePackages,
                currentRow, GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoGetSoftwarePackage"));
            return response.SoftwarePackages;
        }

        public IList<ISoftwareClass> GetSoftwareBundle(int currentRow)
        {
            var response = GetResponse<SoftwareClassRequest, SoftwareClassResponse>(_swmService.GetSoftwareClasses,
                currentRow, GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoGetSoftwareBundle"));
            return response.SoftwareClasses;
        }

        public string ReinstallSoftware(int clientId, string softwareId)
        {
            var request = new ReinstallSoftwareRequest();
            request.ClientID = clientId;
            request.SoftwareID = softwareId;
            request.DistCommand = 99;

            // The first attempt treats the ID as a software ID; any EmpirumException, meaning any
            // ServiceFault for this call, leads to the fallback below.
            try
            {
                var response =
                    GetResponse<ReinstallSoftwareRequest, ReinstallSoftwareResponse>(_swmService.ReinstallSoftware,
                        request, GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoReinstallSoftware"));
                return response.TrackingID;
            }
            catch (EmpirumException)
            {
                // The same request object is reused: the ID moves from SoftwareID to
                // SoftwareClassID, and PrepareRequest sets the session context on it again.
                Logger.Info($"SoftwareID {softwareId} not found, SoftwareClassID will be used instead");
                request.SoftwareID = null;
                request.SoftwareClassID = softwareId;
                
                // A second failure is not caught, so its EmpirumException reaches the caller.
                var response =
                    GetResponse<ReinstallSoftwareRequest, ReinstallSoftwareResponse>(_swmService.ReinstallSoftware,
                        request, GRM.GetString(typeof(IServiceWrapperSWM), "FailedtoReinstallSoftware"));
                return response.TrackingID;
            }
            
        }
    }
}
