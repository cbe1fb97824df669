using Valnonex.Common;
using Valnonex.Hosting.Contracts;

namespace Valnonex.Workflows.Activities.Components
{
    /// <summary>
    /// Finds the components the activities use outside a workflow context, in the host's container.
    /// </summary>
    internal static class ComponentLocator
    {
        /// <summary>
        /// Null when the container holds none; a log is always found: where the host registered
        /// none, the log factory's log is used.
        /// </summary>
        public static T Get<T>() where T : class
        {
            T component = ContainerFactory.Resolver.TryGet<T>();
            if (component == null && typeof(T) == typeof(ILog))
            {
                component = (T)LogFactory.GetLog();
            }
            return component;
        }
    }
}
