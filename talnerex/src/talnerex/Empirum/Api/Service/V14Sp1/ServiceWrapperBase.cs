/*
 * Builds the net.tcp binding and core service client from ServiceConnectionInfo, then sets up the
 * SessionContext that every request carries. The constructor runs Initialize; with service
 * credentials the process identity may be impersonated, otherwise a client token is fetched at
 * once with the configured account. Open re-runs Initialize when the client is not open, so each
 * reopen gets a fresh client and, without service credentials, a fresh token. Derived wrappers
 * send calls through GetResponse. It attaches the context via PrepareRequest and turns
 * ServiceFault faults into EmpirumException after logging them.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using Valnonex.Common;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.V14SP1.CoreService;
using Valnonex.Resources;
using talnerex.SPS.Instrumentation;

namespace talnerex.Empirum.Api.Service.V14Sp1
{
    /// <summary>
    /// Connection to the V14 SP1 core service: binding, session token and the core calls, as
    /// V12Sp1.ServiceWrapperBase does it for V12; faults of the V14 SP1 services carry
    /// Valnonex.Empirum.Common.Wcf.ServiceFault.
    /// </summary>
    public abstract class ServiceWrapperBase : IServiceWrapperBase
    {
        /// <summary>
        /// Replaced on every Initialize, so Open throws away the earlier client rather than reusing
        /// it.
        /// </summary>
        protected CoreServiceClient CoreService;

        protected ServiceConnectionInfo ConnectionInfo;
        protected SessionContext Context;
        protected NetTcpBinding Binding;

        /// <summary>
        /// Lets a client method group such as CoreService.GetClientID be passed to GetResponse.
        /// </summary>
        protected delegate TV ServiceMethod<TU, TV>(TU request);

        protected ServiceWrapperBase(ServiceConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
            Initialize();
        }

        private void Initialize()
        {
            // Transport security with Windows credentials is used when either flag is set. With
            // neither flag there is no transport security, and the account data goes only into the
            // token request.
            if (ConnectionInfo.UseServiceCredentials || ConnectionInfo.EncryptWcf)
            {
                Binding = new NetTcpBinding(SecurityMode.Transport);
                Binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            }
            else
            {
                Binding = new NetTcpBinding(SecurityMode.None);
            }
            Binding.Name = "NetTcpBinding";
            // The Int32.MaxValue limits let large responses, such as long software lists, arrive
            // without hitting the default message size.
            Binding.CloseTimeout = new TimeSpan(0, 10, 0);
            Binding.MaxBufferSize = Int32.MaxValue;
            Binding.MaxBufferPoolSize = Int32.MaxValue;
            Binding.MaxReceivedMessageSize = Int32.MaxValue;

            var address = ConnectionInfo.Protocol + "://" + ConnectionInfo.Host + ":" + ConnectionInfo.Port + "/Services/Valnonex.Empirum.PLF.EmpirumAPI.Service.CoreService/CoreService";
            CoreService = GetCoreService(address);
            Context = new SessionContext();

            // No token is requested in this branch; the server is allowed to impersonate the
            // calling process identity.
            if (ConnectionInfo.UseServiceCredentials)
                CoreService.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            else
            {
                var tokenRequest = new TokenRequest();
                tokenRequest.Credentials = new Credentials();
                tokenRequest.Credentials.UserName = ConnectionInfo.UserName;
                tokenRequest.Credentials.Password = ConnectionInfo.Password;
                tokenRequest.Credentials.Domain = ConnectionInfo.DomainName;
                // The token comes from a separate client that is closed right after, so
                // CoreService itself stays unopened until Open. A failed token call throws out of
                // the constructor.
                var tmpService = GetCoreService(address);
                Context.Token = tmpService.GetClientToken(tokenRequest);
                tmpService.Close();
            }

            var subscriber = new Subscriber();
            subscriber.SubscriberIdentifier = "Valnonex ServiceStore";
            Context.Subscriber = subscriber;
        }

        private CoreServiceClient GetCoreService(string uri)
        {
            var core = new CoreServiceClient(Binding, new EndpointAddress(uri));
            // Only EncryptWcf puts the configured account into the Windows credentials;
            // UseServiceCredentials alone leaves the process identity in place.
            if (ConnectionInfo.EncryptWcf)
            {
                core.ClientCredentials.Windows.ClientCredential.UserName = ConnectionInfo.UserName;
                core.ClientCredentials.Windows.ClientCredential.Password = ConnectionInfo.Password;
                core.ClientCredentials.Windows.ClientCredential.Domain = ConnectionInfo.DomainName;
                core.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            }
            return core;
        }

        public virtual void Open()
        {
            // A faulted or closed client is not reopened; it is rebuilt by Initialize, which also
            // fetches a new token when needed.
            if (CoreService.State != CommunicationState.Opened)
            {
                Initialize();
                CoreService.Open();
            }
        }

        public virtual void Close()
        {
            if (CoreService != null)
            {
                // A faulted channel cannot be closed gracefully, so it is aborted; a client
                // already closed is left alone.
                if (CoreService.State == CommunicationState.Faulted)
                    CoreService.Abort();
                else if (CoreService.State != CommunicationState.Closed)
                    CoreService.Close();
            }
        }

        public void SetClientCredentials(ClientCredentials credentials)
        {
            // This changes only the impersonation level and only when service credentials are in
            // use; the given credentials are otherwise untouched.
            if (ConnectionInfo.UseServiceCredentials)
                credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
        }

        public int GetClientID(string domain, string name)
        {
            var request = new GetClientIDRequest();
            request.Domain = domain;
            request.Name = name;
            return GetResponse<GetClientIDRequest, GetClientIDResponse>(CoreService.GetClientID, request,
                GRM.GetString(typeof(IServiceWrapperBase), "FailedtoGetClientID")).ClientID;
        }

        public string[] GetComputerVariableValue(int clientId, string variableName)
        {
            var request = new GetVariableValueRequest();
            // The service takes the object ID as text, so client 42 is sent as "42".
            request.ObjectID = clientId.ToString();
            request.VariableName = variableName;
            request.VarObjtype = VarObjecttype.Computer;
            return GetResponse<GetVariableValueRequest, GetVariableValueResponse>(CoreService.GetVariableValue, request,
                GRM.GetString(typeof(IServiceWrapperBase), "FailedtoGetComputerVariableValue")).VariableValue;
        }

        protected TU GetResponse<T, TU>(ServiceMethod<T, TU> requestMethod, T request, string errorMessage)
            where T : RequestBase
            where TU : ResponseBase
        {
            // Runs before the try, so its ApplicationException reaches the caller unwrapped.
            PrepareRequest(request);
            try
            {
                return requestMethod(request);
            }
            catch (FaultException<Valnonex.Empirum.Common.Wcf.ServiceFault> e)
            {
                // For example, "Failed. Code:5; Reason:denied". Faults of other detail types and
                // communication errors are not caught here and pass through unchanged.
                var strError = $"{errorMessage}. Code:{e.Detail.FaultID}; Reason:{e.Detail.Message}";
                Logger.Error(strError);
                throw new EmpirumException(strError, e);
            }
        }

        public virtual void PrepareRequest(RequestBase request)
        {
            if (CoreService == null)
            {
                throw new ApplicationException("You must call Open() before you can request data from the service!");
            }
            // Every request shares the same Context object, carrying the token and the subscriber.
            request.SessionContext = Context;
        }
    }
}
