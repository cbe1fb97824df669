using System.Data;
using talnerex.SPS.DataLayer.Transaction;
using Valnonex.Persistence.Contracts;
using Valnonex.ServiceRepository.Contracts.Components;
using Xunit;

namespace talnerex.SPS.Utility.Tests
{
    public class DbProviderTests
    {
        /// <summary>
        /// A scope of the provider starts the data layer's transaction with the isolation level asked
        /// for; only a completed scope leaves it to commit, disposing alone rolls it back.
        /// </summary>
        [Fact]
        public void TransactionScopeCommitsOnlyWhenCompleted()
        {
            IDbProvider provider = new DbProvider();
            SPSTransaction completed, abandoned;
            using (IDbTransactionScope scope = provider.GetTransactionScope(true, IsolationLevel.Serializable))
            {
                completed = SPSTransaction.Current;
                Assert.Equal(IsolationLevel.Serializable, completed.IsolationLevel);
                scope.Complete();
            }
            using (provider.GetTransactionScope())
            {
                abandoned = SPSTransaction.Current;
            }
            Assert.True(completed.Consistent);
            Assert.False(abandoned.Consistent);
            Assert.Null(SPSTransaction.Current);
        }
    }
}
