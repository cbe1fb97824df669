/*
 * Adapts a Unity container to the registering and resolving contracts. The generic register
 * methods all funnel into RegisterType(Type, Type, ...), which picks the lifetime, and Get and
 * TryGet resolve from the same Unity instance.
 */
using System;

using Unity;
using Unity.Exceptions;
using Unity.Lifetime;

namespace Valnonex.Hosting.Contracts
{
    /// <summary>
    /// IDependencyContainer and IDependencyResolver over a Unity container, which also resolves
    /// both interfaces to this object.
    /// </summary>
    internal sealed class UnityDependencyContainer : IDependencyContainer, IDependencyResolver
    {
        public IUnityContainer Unity { get; } = new UnityContainer();

        public UnityDependencyContainer()
        {
            // Registering this object under both interfaces lets anything the container builds
            // take IDependencyContainer or IDependencyResolver as a dependency and receive this
            // same adapter.
            Unity.RegisterInstance<IDependencyContainer>(this);
            Unity.RegisterInstance<IDependencyResolver>(this);
        }

        public void RegisterType<TFrom, TTo>(bool overwrite = true) where TTo : TFrom
            => RegisterType(typeof(TFrom), typeof(TTo), null, false, overwrite);

        public void RegisterSingletonType<TFrom, TTo>(bool overwrite = true) where TTo : TFrom
            => RegisterType(typeof(TFrom), typeof(TTo), null, true, overwrite);

        public void RegisterType(Type from, Type to, string name, bool singleton, bool overwrite = true)
        {
            // With overwrite false, an existing registration for this type and name is kept, where
            // a null name means the default registration.
            if (!overwrite && Unity.IsRegistered(from, name))
                return;
            // A singleton uses a container-controlled lifetime, so the container keeps one
            // instance; otherwise a new object is built on every resolve.
            Unity.RegisterType(from, to, name, singleton ? (ITypeLifetimeManager)new ContainerControlledLifetimeManager() : new TransientLifetimeManager());
        }

        public void RegisterInstance<T>(T instance) => Unity.RegisterInstance(instance);

        public T Get<T>() => Unity.Resolve<T>();

        public object Get(Type type) => Unity.Resolve(type);

        public T TryGet<T>() where T : class
        {
            try
            {
                return Unity.Resolve<T>();
            }
            catch (ResolutionFailedException)
            {
                // Only resolution failures turn into null; any other exception still reaches the
                // caller.
                return null;
            }
        }
    }
}
