using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Services.Client
{
    /// <summary>
    /// Calls a REST (web binding) service through a channel built for each call: the endpoint
    /// configured for the contract, or the given server (host[:port][/path], or a full address),
    /// with basic authentication when a user is given.
    /// </summary>
    public class RestGenericServiceFactory<TService> where TService : class
    {
        private readonly string _server;
        private readonly string _userName;
        private readonly string _password;

        public RestGenericServiceFactory()
        {
        }

        public RestGenericServiceFactory(string server) : this(server, null, null)
        {
        }

        public RestGenericServiceFactory(string server, string userName, string password)
        {
            if (string.IsNullOrEmpty(server))
                throw new ArgumentNullException(nameof(server));
            _server = server;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// The server is called over https (only for a server given without scheme).
        /// </summary>
        public bool UseHttps { get; set; }

        public void Execute(Action<TService> action)
        {
            Execute<object>(service => { action(service); return null; });
        }

        /// <summary>
        /// Calls the component registered for the contract, else the service over a channel (see
        /// GenericServiceFactory.Invoke).
        /// </summary>
        public TResult Execute<TResult>(Func<TService, TResult> func)
        {
            return GenericServiceFactory.Invoke(CreateFactory, func);
        }

        private WebChannelFactory<TService> CreateFactory()
        {
            if (_server == null)
                return new WebChannelFactory<TService>("*");

            Uri address = _server.Contains("://")
                ? new Uri(_server)
                : new Uri((UseHttps ? "https://" : "http://") + _server);
            bool secure = address.Scheme == Uri.UriSchemeHttps;
            bool withUser = !string.IsNullOrEmpty(_userName);

            var binding = new WebHttpBinding(secure ? WebHttpSecurityMode.Transport
                : withUser ? WebHttpSecurityMode.TransportCredentialOnly : WebHttpSecurityMode.None);
            if (withUser)
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            var factory = new WebChannelFactory<TService>(binding, address);
            if (withUser)
            {
                factory.Credentials.UserName.UserName = _userName;
                factory.Credentials.UserName.Password = _password;
            }
            return factory;
        }
    }
}
