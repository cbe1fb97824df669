using System;

namespace Valnonex.Hosting.Contracts
{
    /// <summary>
    /// Registration side of the DI container. overwrite = false keeps a registration that already
    /// stands for the contract (and name).
    /// </summary>
    public interface IDependencyContainer
    {
        void RegisterType<TFrom, TTo>(bool overwrite = true) where TTo : TFrom;
        /// <summary>
        /// One instance of TTo is built on first resolve and shared by every later resolve.
        /// </summary>
        void RegisterSingletonType<TFrom, TTo>(bool overwrite = true) where TTo : TFrom;
        void RegisterType(Type from, Type to, string name, bool singleton, bool overwrite = true);
        void RegisterInstance<T>(T instance);
    }
}
