using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Services.Client
{
    /// <summary>
    /// Calls a Valnonex service: the component the application registers for the contract, in
    /// process (see ComponentLookup); else through a channel built for one call, whose endpoint comes
    /// from the client section of the configuration: the one endpoint configured for the contract.
    /// Execute talks SOAP, ExecuteRest talks the web (REST) binding of the same contract.
    /// </summary>
    public static class GenericServiceFactory
    {
        private const string ConfiguredEndpointForContract = "*";

        /// <summary>
        /// Set by the application start: the component registered for a contract, or null when none is.
        /// </summary>
        public static Func<Type, object> ComponentLookup { get; set; }

        public static void Execute<TService>(Action<TService> action)
        {
            Execute<TService, object>(svc => { action(svc); return null; });
        }

        public static TResult Execute<TService, TResult>(Func<TService, TResult> func)
        {
            return Invoke(() => new ChannelFactory<TService>(ConfiguredEndpointForContract), func);
        }

        public static void ExecuteRest<TService>(Action<TService> action) where TService : class
        {
            ExecuteRest<TService, object>(svc => { action(svc); return null; });
        }

        public static TResult ExecuteRest<TService, TResult>(Func<TService, TResult> func) where TService : class
        {
            return Invoke(() => new WebChannelFactory<TService>(ConfiguredEndpointForContract), func);
        }

        /// <summary>
        /// A registered component is called directly. Else closes channel and factory after the call;
        /// on a failure both are aborted and the exception goes on to the caller.
        /// </summary>
        internal static TResult Invoke<TService, TResult>(Func<ChannelFactory<TService>> createFactory, Func<TService, TResult> func)
        {
            if (ComponentLookup?.Invoke(typeof(TService)) is TService component)
                return func(component);
            ChannelFactory<TService> factory = createFactory();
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
