using System;
using Valnonex.ServiceRepository.Contracts.Components;

namespace Valnonex.Persistence.Contracts
{
    public static class DbProviderExtensions
    {
        /// <summary>
        /// Runs a service call of the UI in one transaction of the provider: completed when the
        /// call returns, rolled back when it throws.
        /// </summary>
        public static T RunInUiTransaction<T>(this IDbProvider dbProvider, Func<T> action)
        {
            if (dbProvider == null)
                throw new ArgumentNullException(nameof(dbProvider));
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            using (var scope = dbProvider.GetTransactionScope())
            {
                var result = action();
                scope.Complete();
                return result;
            }
        }
    }
}
