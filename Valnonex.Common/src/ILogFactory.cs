/*
 * Supplies ILog instances: unnamed, for a type, or for a name.
 */
using System;

namespace Valnonex.Common
{
    public interface ILogFactory
    {
        ILog GetLog();
        ILog GetLog(Type type);
        ILog GetLog(string name);
    }
}
