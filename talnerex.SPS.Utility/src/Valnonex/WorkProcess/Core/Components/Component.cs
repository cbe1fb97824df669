/*
 * Gives each component interface one shared instance per process: Instance asks the DI container
 * first and otherwise builds the built-in implementation listed in ComponentDefaults. The result
 * sits in a static field of each closed generic type, so Component<IWorkExecutionProvider> keeps
 * its own instance, apart from any other T.
 */
using System;
using System.Collections.Generic;
using Valnonex.Hosting.Contracts;
using Valnonex.WorkProcess.Core.Execution;

namespace Valnonex.WorkProcess.Core.Components
{
    /// <summary>
    /// The one process-wide instance of a work-process component: what the DI container holds
    /// for <typeparamref name="T"/>, else the built-in implementation; taken once and kept.
    /// </summary>
    public static class Component<T> where T : class
    {
        private static readonly object _sync = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                // The check outside the lock keeps reads cheap once the field is set; the second
                // check inside stops two threads that race on the first call from both resolving.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = ContainerFactory.Resolver.TryGet<T>() ?? ComponentDefaults.Create<T>();
                    }
                }
                return _instance;
            }
        }
    }

    internal static class ComponentDefaults
    {
        private static readonly Dictionary<Type, Func<object>> _defaults = new Dictionary<Type, Func<object>>
        {
            { typeof(IWorkExecutionProvider), () => new WorkExecutionProvider() }
        };

        internal static T Create<T>() where T : class
        {
            Func<object> factory;
            // A type that is neither in the container nor in this table throws; nothing is cached
            // then, so the next Instance access tries again.
            if (!_defaults.TryGetValue(typeof(T), out factory))
                throw new InvalidOperationException("No component is registered for " + typeof(T).FullName + ".");
            return (T)factory();
        }
    }
}
