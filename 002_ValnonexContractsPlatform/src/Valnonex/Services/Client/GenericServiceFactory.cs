using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Services.Client
{
    /// <summary>
    /// Calls a Valnonex service through a channel built for one call. The endpoint comes from the
    /// client section of the configuration: the one endpoint configured for the contract.
    /// Execute talks SOAP, ExecuteRest talks the web (REST) binding of the same contract.
    /// </summary>
    public static class GenericServiceFactory
    {
        private const string ConfiguredEndpointForContract = "*";

        public static void Execute<TService>(Action<TService> action)
        {
            Execute<TService, object>(svc => { action(svc); return null; });
        }

        public static TResult Execute<TService, TResult>(Func<TService, TResult> func)
        {
            return Invoke(new ChannelFactory<TService>(ConfiguredEndpointForContract), func);
        }

        public static void ExecuteRest<TService>(Action<TService> action) where TService : class
        {
            ExecuteRest<TService, object>(svc => { action(svc); return null; });
        }

        public static TResult ExecuteRest<TService, TResult>(Func<TService, TResult> func) where TService : class
        {
            return Invoke(new WebChannelFactory<TService>(ConfiguredEndpointForContract), func);
        }

        /// <summary>
        /// Closes channel and factory after the call; on a failure both are aborted and the
        /// exception goes on to the caller.
        /// </summary>
        internal static TResult Invoke<TService, TResult>(ChannelFactory<TService> factory, Func<TService, TResult> func)
        {
            TService channel = factory.CreateChannel();
            var clientChannel = (IClientChannel)channel;
            try
            {
                TResult result = func(channel);
                clientChannel.Close();
                factory.Close();
                return result;
            }
            catch
            {
                clientChannel.Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
