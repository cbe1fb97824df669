/*
 * Gathers data-layer tests for five separate behaviours: invariant number formatting and culture
 * restoring, parameter handling in SPSParameterCollection, a type filter in ExpressionQuery, the
 * staging builder with no class, and nesting of SPSTransactionScope. The culture tests set de-DE
 * on the thread and put the earlier cultures back in finally.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Staging;
using talnerex.SPS.DataLayer.Transaction;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    public class CultureTests
    {
        [Fact]
        public void InCondition_WritesNumbersInvariantUnderAnyCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Decimals are formatted invariantly even under de-DE, which would otherwise write
                // 1,5 inside the list. Values are joined with commas and no spaces.
                Assert.Equal("Amount IN (1.5,2.25)", DALHelper.BuildInCondition("Amount", new[] { 1.5m, 2.25m }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void DataList_RestoresTheThreadCulturesWhenNoneIsGiven()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture, beforeUi = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // Without a database the read stops in the data layer; the cultures must be back.
                Record.Exception(() => new DataReaderProvider(null).GetDataList(Guid.NewGuid(), "ID", (int?)null));

                // Both cultures were de-DE before the call. Finding de-DE again shows GetDataList,
                // given no culture, puts back the thread cultures it found even though the read
                // failed.
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
                Thread.CurrentThread.CurrentUICulture = beforeUi;
            }
        }
    }

    public class ParameterCollectionTests
    {
        [Fact]
        public void DistinctValues_GetTheirOwnParameters()
        {
            // Each pair must yield two different names. Values half a second apart, and an empty
            // string versus null, must not be taken as the same value.
            var parameters = new SPSParameterCollection();
            var at = new DateTime(2020, 1, 2, 3, 4, 5);

            Assert.NotEqual(parameters.Add(DbType.DateTime, at), parameters.Add(DbType.DateTime, at.AddMilliseconds(500)));
            Assert.NotEqual(parameters.Add(DbType.String, ""), parameters.Add(DbType.String, null));
        }

        [Fact]
        public void Clear_ForgetsListParameters()
        {
            var parameters = new SPSParameterCollection();
            // After Clear, the output is empty. This shows the old list mark is gone and the plain
            // parameter added afterwards writes no SQL.
            parameters.MarkAsListParameter(parameters.Add(DbType.String, "a"), "nvarchar");

            parameters.Clear();
            parameters.Add(DbType.String, "b");

            Assert.Equal("", parameters.GetSqlForParameters());
        }
    }

    public class ExpressionQueryTests
    {
        [Fact]
        public void TypeRestriction_WithNoQualifyingType_MatchesNothing()
        {
            var query = new ExpressionQuery(TestSchema.Instance.Ticket, new DataSetMaterializer(), IsSecured.Unsecured);
            // A new GUID names no type in the test schema, so no type qualifies. The condition
            // then becomes the always-false (1 = 0) instead of being dropped.
            query.SetRestrictToTypeIds(new[] { Guid.NewGuid() });

            query.PrepareWhereCondition();

            Assert.Equal("(1 = 0)", query.WhereExpression?.CalculatedQuery);
        }
    }

    public class StagingTests
    {
        [Fact]
        public void BuilderOfAMissingClass_WritesNoUpdateColumns()
        {
            StringBuilder production = new StringBuilder(), staging = new StringBuilder(), condition = new StringBuilder();

            // A builder created with no class leaves all three builders empty.
            new AsqlBuilderType().BuildUpdateAttributesAsql(production, staging, condition);

            Assert.Equal("", production.ToString() + staging + condition);
        }
    }

    public class TransactionScopeTests
    {
        [Fact]
        public void SuppressScope_HidesTheTransactionUntilItEnds()
        {
            // The outer scope makes a current transaction. The Suppress scope hides it while open
            // and brings back the same object when disposed.
            using (new SPSTransactionScope())
            {
                SPSTransaction outer = SPSTransaction.Current;
                using (new SPSTransactionScope(SPSTransactionScopeOption.Suppress))
                {
                    Assert.Null(SPSTransaction.Current);
                }
                Assert.Same(outer, SPSTransaction.Current);
            }
        }
    }
}
