/*
 * Provides a process-wide, replaceable factory that hands out an IResourceManager per type. Until
 * SetDefaultResourceManagerFactory is called, a built-in fallback returns managers that echo each
 * key back, so lookups never fail but return no resource text. One lock serializes replacing the
 * factory and reading from it.
 */
using System;

namespace Valnonex.Common.Resources
{
    public static class ResourceManagerFactory
    {
        private static readonly object LockObject = new object();

        private static IResourceManagerFactory _factory = new FakeFactory();

        public static void SetDefaultResourceManagerFactory(IResourceManagerFactory factory)
        {
            Guard.NullArgument(factory, nameof(factory));
            lock (LockObject)
            {
                // The swap affects only later calls; managers already handed out keep coming from
                // the old factory.
                _factory = factory;
            }
        }

        public static IResourceManager GetResourceManager(Type sourceType)
        {
            lock (LockObject)
            {
                // The lock also covers the factory call itself, so a slow factory blocks
                // concurrent lookups and replacements.
                return _factory.GeResourceManager(sourceType);
            }
        }

        private class FakeFactory : IResourceManagerFactory
        {
            public IResourceManager GeResourceManager(Type sourceType)
            {
                // A new echoing manager is built on every call, whatever the sourceType.
                return new FakeManager();
            }

            private class FakeManager : IResourceManager
            {
                public string GetTypeString(string key)
                {
                    return key;
                }

                /// <summary>
                /// The format arguments are discarded, and the raw key is returned unformatted; the
                /// other overloads behave the same way.
                /// </summary>
                public string GetTypeString(string key, params object[] args)
                {
                    return key;
                }

                public string GetAsmString(string key)
                {
                    return key;
                }

                public string GetAsmString(string key, params object[] args)
                {
                    return key;
                }

                public string GetGlobalString(string key)
                {
                    return key;
                }

                public string GetGlobalString(string key, params object[] args)
                {
                    return key;
                }
            }
        }
    }
}
