using System;

namespace Valnonex.Hosting.Contracts
{
    /// <summary>
    /// Resolving side of the DI container. Get throws when the type cannot be built; TryGet gives
    /// null instead.
    /// </summary>
    public interface IDependencyResolver
    {
        T Get<T>();
        object Get(Type type);
        T TryGet<T>() where T : class;
    }
}
