using System;

namespace Valnonex.Common.Resources
{
    /// <summary>
    /// Возвращает менеджер ресурсов, в зависимости, по тому в какой сборке лежит переданный тип
    /// </summary>
    public interface IResourceManagerFactory
    {
        /// <summary>
        /// Returns the resource manager for the assembly that contains sourceType.
        /// </summary>
        IResourceManager GeResourceManager(Type sourceType);
    }
}
