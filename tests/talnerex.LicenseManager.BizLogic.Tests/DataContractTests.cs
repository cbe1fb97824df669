/*
 * Checks license-management helpers in isolation: the row parser that fills LicenseModel
 * properties from DataTable columns, the RelationChanges diff, the demand kind checks on
 * DemandValidationInfo, the SQL IN/NOT IN and AND builders, and ApplicationLock exclusion. Each
 * test builds its input in memory and compares the result directly. Only the lock test depends on
 * state shared between instances, and it releases both locks.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.Extensions;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Validation;
using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.SPS.BizLayer.ApplicationLocks;
using Xunit;

namespace talnerex.LicenseManager.BizLogic.Tests
{
    public class DataContractTests
    {
        [Fact]
        public void Rows_read_by_the_repositories_fill_the_matching_properties()
        {
            var table = new DataTable();
            // Columns match properties regardless of case ("ID" fills Id, "countexpression" fills
            // CountExpression), and a column with no matching property is ignored.
            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("countexpression", typeof(string));
            table.Columns.Add("ConsolidationType", typeof(int));
            table.Columns.Add("Unknown", typeof(string));
            var id = Guid.NewGuid();
            table.Rows.Add(id, "[Count] * 2", (int)DemandConsolidationType.NamedUser, "x");
            // DBNull yields Guid.Empty and string.Empty, and 9999 ends as the enum's default, as
            // asserted below.
            table.Rows.Add(DBNull.Value, DBNull.Value, 9999, "y");

            var models = DataRowEntityParser.Convert<LicenseModel>(table.Rows).ToList();

            Assert.Equal(id, models[0].Id);
            Assert.Equal("[Count] * 2", models[0].CountExpression);
            Assert.Equal(DemandConsolidationType.NamedUser, models[0].ConsolidationType);
            Assert.Equal(Guid.Empty, models[1].Id);
            Assert.Equal(string.Empty, models[1].CountExpression);
            Assert.Equal(default(DemandConsolidationType), models[1].ConsolidationType);
        }

        [Fact]
        public void Relation_changes_hold_what_the_template_adds_and_removes()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();

            // Old list {a, b}, new list {b, c}: c is added, a is removed, b is kept, so
            // ChangedItems holds the two changes.
            var changes = new RelationChanges(new ArrayList { a, b }, new ArrayList { b, c });

            Assert.Equal(new[] { c }, changes.AddedItems.Select(i => i.Id));
            Assert.Equal(new[] { a }, changes.RemovedItems.Select(i => i.Id));
            Assert.Equal(2, changes.ChangedItems.Length);
            Assert.Empty(new RelationChanges(new ArrayList { a }, new ArrayList { a }).ChangedItems);
        }

        [Theory]
        [InlineData(DemandConsolidationType.Default, false, true, false, false)]
        [InlineData(DemandConsolidationType.Advanced, true, true, true, false)]
        [InlineData(DemandConsolidationType.General, true, false, true, false)]
        [InlineData(DemandConsolidationType.NamedUser, false, false, false, true)]
        public void Demand_validation_recognises_its_target_kinds(DemandConsolidationType type, bool withUser, bool expectVm, bool expectAssetWithUser, bool expectNamedUserWithAsset)
        {
            var info = new DemandValidationInfo
            {
                ConsolidationType = type,
                HostId = Guid.NewGuid(),
                UserObjId = withUser ? Guid.NewGuid() : Guid.Empty
            };

            Assert.Equal(expectVm, info.IsVirtualMachineDemand());
            Assert.Equal(expectAssetWithUser, info.IsAssetModelDemandWithUserTarget());
            Assert.Equal(expectNamedUserWithAsset, info.IsNamedUserModelDemandWithAssetTarget());
        }

        [Fact]
        public void In_conditions_quote_values_and_handle_empty_lists()
        {
            // The quote is doubled, the duplicate "c" appears once, and first-seen order is kept.
            Assert.Equal("ID IN ('a''b','c')", DataLayerHelper.BuildInCondition("ID", new[] { "a'b", "c", "c" }));
            // An empty list gives an always-false IN and an always-true NOT IN, so the SQL stays
            // valid.
            Assert.Equal("1 = 0", DataLayerHelper.BuildInCondition("ID", new Guid[0]));
            Assert.Equal("1 = 1", DataLayerHelper.BuildNotInCondition("ID", new Guid[0]));
        }

        [Fact]
        public void Filters_are_joined_with_and()
        {
            var where = new StringBuilder();
            where.AppendFilterWithAndClause("A = 1").AppendFilterWithAndClause(null).AppendFilterWithAndClause("B = 2");

            Assert.Equal("(A = 1) AND (B = 2)", where.ToString());
            // The string overload returns a new string with the same wrapping.
            Assert.Equal("(X)", string.Empty.AppendFilterWithAndClause("X"));
        }

        [Fact]
        public void An_object_locked_by_one_process_cannot_be_locked_by_another_until_released()
        {
            var demand = Guid.NewGuid();
            var first = new ApplicationLock(new[] { demand }, Guid.NewGuid());
            // Overlapping on one id is enough to block the second lock, even though it also covers
            // another object.
            var second = new ApplicationLock(new[] { demand, Guid.NewGuid() }, Guid.NewGuid());

            Assert.True(first.TrySet());
            Assert.False(second.TrySet());
            // Once the first lock is released the second succeeds; it is released too, so no lock
            // stays held for later tests.
            first.Release();
            Assert.True(second.TrySet());
            second.Release();
        }
    }
}
