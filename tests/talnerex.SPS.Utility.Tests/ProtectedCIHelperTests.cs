/*
 * Tests how ProtectedCIHelper.AddProtectedItemFilter extends a where clause by class name or class
 * ID. A static initializer uses reflection to register a SQL connector creator in the
 * SPSDataEngine singleton and to build a SchemaManager holding the classes Category and Plain,
 * with two protected items on Category. It then stores that manager as the engine's loaded schema
 * and flags the engine initialized. The theory compares the built clause with the expected text
 * and checks that WhereExpressionParser accepts it.
 */
using System;
using System.Collections;
using System.Reflection;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using Xunit;

namespace talnerex.SPS.Utility.Tests
{
    /// <summary>
    /// Chosen rule: on a protected class the records the protection table lists as NotSet are left
    /// out of the condition. The engine's schema is put in memory as the database would load it.
    /// </summary>
    public class ProtectedCIHelperTests
    {
        /// <summary>
        /// Flags for the engine's private instance fields, methods and properties, and for the
        /// non-public constructors called through Activator.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// IDs of the two protected items on Category: Locked gets state NotSet and Customizable
        /// gets Customizable.
        /// </summary>
        private static readonly Guid Locked = Guid.NewGuid(), Customizable = Guid.NewGuid();
        /// <summary>
        /// Static initializers run in textual order, so this must stay after Locked and
        /// Customizable, which Start reads.
        /// </summary>
        private static readonly Guid CategoryId = Start();

        private static Guid Start()
        {
            var engine = SPSDataEngine.Instance();
            // The connection manager keeps connector creators by name; the SQL creator, made
            // through its non-public constructor, goes in under DefaultConnector, the name the
            // schema manager below is built with and stored under.
            var connections = typeof(SPSDataEngine).GetField("_connectionManager", Hidden).GetValue(engine);
            var creator = (IConnectorCreator)Activator.CreateInstance(typeof(SPSDataEngine).Assembly.GetType("talnerex.SPS.DataLayer.Persistence.Connector.Sql.SqlConnectorCreator"), true);
            creator.ConnectorName = "DefaultConnector";
            ((IDictionary)connections.GetType().GetField("_connectorCreatorTable", Hidden).GetValue(connections))["DefaultConnector"] = creator;
            var managerType = typeof(SPSDataEngine).Assembly.GetType("talnerex.SPS.DataLayer.Schema.Internal.SchemaManager");
            // The SchemaManager is built through its non-public constructor from the connector
            // name and a null second argument, and ResetSchema is called on it before any class is
            // added.
            var manager = Activator.CreateInstance(managerType, Hidden, null, new object[] { "DefaultConnector", null }, null);
            managerType.GetMethod("ResetSchema", Hidden).Invoke(manager, null);
            Guid categoryId = Guid.NewGuid();
            // Category gets the ID that Start returns, so tests can pass it instead of the name;
            // Plain gets a fresh ID. Each ObjectClass is built through its non-public constructor
            // and handed the manager.
            foreach (var name in new[] { "Category", "Plain" })
                managerType.GetMethod("AddClass").Invoke(manager, new[] { Activator.CreateInstance(typeof(ObjectClass), Hidden, null, new object[] { name == "Category" ? categoryId : Guid.NewGuid(), name, manager }, null) });
            object items = managerType.GetProperty("ProtectedDataItems", Hidden).GetValue(manager);
            MethodInfo add = items.GetType().GetMethod("AddProtectedItem", Hidden);
            // Only Locked has DataProtectionState.NotSet, so only its ID is expected in the NOT ID
            // IN list.
            add.Invoke(items, new object[] { Locked, null, categoryId, DataProtectionState.NotSet, false, null, manager });
            add.Invoke(items, new object[] { Customizable, null, categoryId, DataProtectionState.Customizable, false, null, manager });
            ((IDictionary)typeof(SPSDataEngine).GetField("_loadedSchemas", Hidden).GetValue(engine))["DefaultConnector"] = manager;
            typeof(SPSDataEngine).GetField("_isInitialized", Hidden).SetValue(engine, true);
            return categoryId;
        }

        /// <summary>
        /// Plain has no protected items, so its clause passes through unchanged; an unknown class
        /// with a null clause gives null. For Category a null clause gives the exclusion alone;
        /// otherwise the clause is wrapped in parentheses and ANDed with it, e.g. State = 1 becomes
        /// (State = 1) AND NOT ID IN ('&lt;Locked&gt;').
        /// </summary>
        [Theory]
        [InlineData("Plain", "State = 1", "State = 1")]
        [InlineData("Unknown", null, null)]
        [InlineData("Category", null, "NOT ID IN ('{0}')")]
        [InlineData("Category", "State = 1", "(State = 1) AND NOT ID IN ('{0}')")]
        public void ProtectedClassLeavesOutRecordsWithoutState(string className, string where, string expected)
        {
            string result = ProtectedCIHelper.AddProtectedItemFilter(className, where);
            // {0} is filled with Locked, so Customizable must not appear in the result.
            Assert.Equal(expected == null ? null : string.Format(expected, Locked), result);
            // Passing Category's ID as a string instead of its name must give the same result;
            // other names are passed unchanged.
            Assert.Equal(result, ProtectedCIHelper.AddProtectedItemFilter(className == "Category" ? CategoryId.ToString() : className, where));
            // The built clause must also get through WhereExpressionParser.Parse without throwing;
            // a null result is not parsed.
            if (result != null) new WhereExpressionParser().Parse(result);
        }
    }
}
