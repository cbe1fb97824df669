/*
 * Holds the state that the versioned service wrappers share: a NetTcpBinding configured from the
 * connection settings, the core service client, and a session context that every request carries.
 * Construction calls Initialize, which picks one of three security setups and builds the core
 * client. Initialize then either enables Windows impersonation or logs in once through a temporary
 * client to get a token for the context. Derived wrappers reuse Binding and SetClientCredentials
 * to build their own clients and send calls through GetResponse. GetResponse stamps the context
 * via PrepareRequest and converts ServiceFault replies into EmpirumException. Open rebuilds this
 * state whenever the core client is not open, and Close shuts or aborts the client depending on
 * its channel state.
 */
using Valnonex.Common;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.Core;
using Valnonex.Resources;

using System;
using System.ServiceModel.Description;
using System.Security.Principal;
using System.ServiceModel;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;

namespace talnerex.Empirum.Api.Service.V12Sp1
{
    public abstract class ServiceWrapperBase : IServiceWrapperBase
    {
        protected CoreServiceClient CoreService;

        protected ServiceConnectionInfo ConnectionInfo;
        /// <summary>
        /// Shared by every request through PrepareRequest; it holds the subscriber identity and,
        /// when service credentials are off, the login token.
        /// </summary>
        protected SessionContext Context;
        /// <summary>
        /// Derived wrappers build their own clients on this same binding, so its security, timeouts
        /// and quotas apply to every channel.
        /// </summary>
        protected NetTcpBinding Binding;

        /// <summary>
        /// Matches any generated client operation that takes one request and returns one response,
        /// so GetResponse can wrap them all the same way.
        /// </summary>
        protected delegate TV ServiceMethod<TU, TV>(TU request);

        protected ServiceWrapperBase(ServiceConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
            Initialize();
            
        }

        private void Initialize()
        {
            // Three setups: service credentials use transport security with the current Windows
            // identity; EncryptWcf uses transport security with the configured Windows account,
            // which GetCoreService attaches; otherwise security is off.
            if (ConnectionInfo.UseServiceCredentials)
            {
                // Constructed with None but switched to Transport on the next line, so the
                // effective mode is Transport with Windows client credentials.
                Binding = new NetTcpBinding(SecurityMode.None);
                Binding.Security.Mode = SecurityMode.Transport;
                Binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                Binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            }
            else
            {
                if (ConnectionInfo.EncryptWcf)
                {
                    Logger.Debug($"Encryption is enabled");
                    Binding = new NetTcpBinding(SecurityMode.Transport);
                    Binding.Security.Mode = SecurityMode.Transport;
                    Binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                    Binding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                }
                else
                {
                    Binding = new NetTcpBinding(SecurityMode.None);
                    Binding.Security.Mode = SecurityMode.None;
                    Binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                    Binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                }
            }
            
            // Set after the branch, so it is applied in all three setups.
            Binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign;
            Binding.Name = "NetTcpBinding";
            // Sending and opening give up after one minute, while receiving and closing allow ten
            // minutes.
            Binding.SendTimeout = new TimeSpan(0, 1, 0);
            Binding.ReceiveTimeout = new TimeSpan(0, 10, 00);
            Binding.OpenTimeout = new TimeSpan(0, 1, 0);
            Binding.CloseTimeout = new TimeSpan(0, 10, 0);
            Binding.TransactionFlow = false;
            Binding.TransferMode = TransferMode.Buffered;
            Binding.TransactionProtocol = TransactionProtocol.OleTransactions;
            Binding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            Binding.ListenBacklog = 10;
            // Message and buffer sizes are raised to 2147483647 bytes, so the reader quotas below
            // (8192-character strings, 16384-element arrays, depth 32) are the tighter limits on
            // incoming data.
            Binding.MaxBufferSize = Int32.MaxValue;
            Binding.MaxBufferPoolSize = 2147483647L;
            Binding.MaxReceivedMessageSize = 2147483647L;
            Binding.MaxConnections = 10;
            Binding.ReaderQuotas.MaxDepth = 32;
            Binding.ReaderQuotas.MaxStringContentLength = 8192;
            Binding.ReaderQuotas.MaxArrayLength = 16384;
            Binding.ReaderQuotas.MaxBytesPerRead = 4096;
            Binding.ReaderQuotas.MaxNameTableCharCount = 16384;
            // Mono's NetTcpBinding has no reliable session (ReliableSession is null there).
            if (Binding.ReliableSession != null)
            {
                Binding.ReliableSession.Ordered = true;
                Binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 10, 0);
                Binding.ReliableSession.Enabled = false;
            }


            var address = ConnectionInfo.Protocol + "://" + ConnectionInfo.Host + ":" + ConnectionInfo.Port + "/Services/Valnonex.CoreService/CoreService";
            CoreService = GetCoreService(address);
            Context = new SessionContext();

            if (ConnectionInfo.UseServiceCredentials)
                CoreService.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            else
            {
                var tokenRequest = new TokenRequest();
                tokenRequest.Credentials = new Valnonex.Common.Credentials();
                tokenRequest.Credentials.UserName = ConnectionInfo.UserName;
                tokenRequest.Credentials.Password = ConnectionInfo.Password;
                tokenRequest.Credentials.Domain = ConnectionInfo.DomainName;
                Logger.Debug($"Credentials used in request token: user {ConnectionInfo.UserName}, domain {ConnectionInfo.DomainName}");
                // A separate client fetches the token so CoreService itself stays unopened; it is
                // closed right after, and a failing GetClientToken call propagates out of the
                // constructor or Open.
                var tmpService = GetCoreService(address);
                var token = tmpService.GetClientToken(tokenRequest);
                tmpService.Close();
                
                Logger.Debug("Token retrieved");
                Context.Token = token;
            }

            var subscriber = new Subscriber();
            // Every request's context carries this fixed subscriber identifier.
            subscriber.SubscriberIdentifier = "Valnonex ServiceStore";
            Context.Subscriber = subscriber;
        }

        private CoreServiceClient GetCoreService(string uri)
        {
            var core = new CoreServiceClient(Binding, new System.ServiceModel.EndpointAddress(uri));
            // Only in encrypted mode is the configured account set as the Windows client
            // credential; in the other modes the client keeps its default credential.
            if (ConnectionInfo.EncryptWcf)
            {
                Logger.Debug($"Credentials used in encrypted mode: user {ConnectionInfo.UserName}, domain {ConnectionInfo.DomainName}");
                // pass account's credentials
                core.ClientCredentials.Windows.ClientCredential.UserName = ConnectionInfo.UserName;
                core.ClientCredentials.Windows.ClientCredential.Password = ConnectionInfo.Password;
                core.ClientCredentials.Windows.ClientCredential.Domain = ConnectionInfo.DomainName;
                core.ClientCredentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            }

            return core;
        }

        public virtual void Open()
        {
            // A client fresh from the constructor is still in the Created state, so the first Open
            // rebuilds the binding, the core client and the context, and when service credentials
            // are off it fetches a new token before opening.
            if (CoreService.State != System.ServiceModel.CommunicationState.Opened)
            {
                Initialize();
                CoreService.Open();
            }
        }

        public virtual void Close()
        {
            if (CoreService != null)
            {
                Logger.Debug($"Core service state: {CoreService.State}");
                //We don't close faulted services to avoid additional errors. They have to be aborted instead.
                if (CoreService.State != System.ServiceModel.CommunicationState.Faulted)
                {
                    //Close services only if they aren't already.
                    if (CoreService.State != System.ServiceModel.CommunicationState.Closed)
                    {
                        CoreService.Close();
                        Logger.Debug("Core service closed");
                    }
                }
                else
                {
                    CoreService.Abort();
                }
            }
        }

        public void SetClientCredentials(ClientCredentials credentials)
        {
            // Derived wrappers call this for their own clients so that they get the same
            // impersonation level as CoreService; in other modes it changes nothing.
            if (ConnectionInfo.UseServiceCredentials)
                credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
        }

        #region IServiceWrapperBase implementation

        public int GetClientID(string domain, string name)
        {
            var request = new GetClientIDRequest();
            request.Domain = domain;
            request.Name = name;
            
            var response = GetResponse<GetClientIDRequest, GetClientIDResponse>(CoreService.GetClientID, request,
                GRM.GetString(typeof(IServiceWrapperBase), "FailedtoGetClientID"));
            return response.ClientID;
        }

        public string[] GetComputerVariableValue(int clientId, string variableName)
        {
            var request = new GetVariableValueRequest();
            // The service takes the object ID as a string, so client 42 is sent as "42".
            request.ObjectID = clientId.ToString();
            request.VariableName = variableName;
            request.VarObjtype = VarObjecttype.Computer;

            var response =
                GetResponse<GetVariableValueRequest, GetVariableValueResponse>(CoreService.GetVariableValue, request,
                    GRM.GetString(typeof(IServiceWrapperBase), "FailedtoGetComputerVariableValue"));
            return response.VariableValue;
        }
        #endregion

        #region General Communication Methods

        /// <summary>
        /// Uses the fixed text "Empirum service error" as the prefix for a fault message.
        /// </summary>
        protected TU GetResponse<T, TU>(ServiceMethod<T, TU> requestMethod, T request)
            where T : RequestBase
            where TU : ResponseBase
        {
            return GetResponse(requestMethod, request, "Empirum service error");
        }

        protected TU GetResponse<T, TU>(ServiceMethod<T, TU> requestMethod, T request, string errorMessage)
            where T : RequestBase
            where TU : ResponseBase
        {
            // PrepareRequest runs outside the try, so its ApplicationException reaches the caller
            // unwrapped.
            PrepareRequest(request);

            try
            {
                return requestMethod(request);
            }
            catch (FaultException<ServiceFault> e)
            {
                // For the message "Failed", FaultID 5 and Message "Denied" this gives "Failed.
                // Code:5; Reason:Denied". Only ServiceFault faults are translated; timeouts and
                // other communication exceptions propagate unchanged.
                var strError = $"{errorMessage}. Code:{e.Detail.FaultID}; Reason:{e.Detail.Message}";
                Logger.Error(strError);
                Logger.Error(e);

                throw new EmpirumException(strError, e);
            }
        }

        public virtual void PrepareRequest(RequestBase request)
        {
            if (CoreService == null)
            {
                throw new ApplicationException("You must call Open() before you can request data from the service!");
            }

            // The same Context instance is assigned to every request, so a token replaced by Open
            // reaches all later calls.
            request.SessionContext = Context;
        }
        #endregion
    }
}
