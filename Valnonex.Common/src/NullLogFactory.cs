using System;

namespace Valnonex.Common
{
    /// <summary>
    /// Empty factory for general use, i.e. DataLayer
    /// </summary>
    internal class NullLogFactory : ILogFactory
    {
        /// <summary>
        /// Each overload returns a new NullLog; the type and name are ignored.
        /// </summary>
        public ILog GetLog()
        {
            return new NullLog();
        }

        public ILog GetLog(Type type)
        {
            return new NullLog();
        }

        public ILog GetLog(string name)
        {
            return new NullLog();
        }
    }
}
