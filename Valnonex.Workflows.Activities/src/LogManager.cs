/*
 * Resolves the shared ILog from ComponentLocator once, on first use of LogManager, and exposes it
 * to every activity.
 */
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Components;

namespace Valnonex.Workflows.Activities
{
    public static class LogManager
    {
        static LogManager()
        {
            Log = ComponentLocator.Get<Valnonex.Common.ILog>();
        }

        public static Valnonex.Common.ILog Log { get; private set; }
    }
}
