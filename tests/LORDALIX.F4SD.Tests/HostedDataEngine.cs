using System;
using System.Collections;
using System.Reflection;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace LORDALIX.F4SD.Tests
{
    /// <summary>
    /// The web host initialises the data engine from the database before it loads the plug-in. With no SQL Server
    /// here, the classes the helper service looks up by name are put into the engine's schema in memory; every
    /// query the service then sends fails as it would with the database away. 015's tests start it with theirs.
    /// </summary>
    internal static class HostedDataEngine
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        internal static readonly bool Started = Start(new string[0], "SPSUserClassBase", "SPSAccountClassBase", "SPSCommonClassBase", "SPSAccountClassAD",
            "SPSActivityClassBase", "SPSActivityClassIncident", "SPSActivityClassUnitOfWork", "SPSScCategoryClassBase", "SPSAssetClassBase");

        internal static bool Start(string[] typeNames, params string[] classNames)
        {
            var engine = SPSDataEngine.Instance();
            var connections = typeof(SPSDataEngine).GetField("_connectionManager", Hidden).GetValue(engine);
            var creator = (IConnectorCreator)Activator.CreateInstance(typeof(SPSDataEngine).Assembly.GetType("talnerex.SPS.DataLayer.Persistence.Connector.Sql.SqlConnectorCreator"), true);
            creator.ConnectorName = "DefaultConnector";
            creator.DatabaseName = "M42";
            creator.DatabaseSchema = "dbo";
            ((IDictionary)connections.GetType().GetField("_connectorCreatorTable", Hidden).GetValue(connections))["DefaultConnector"] = creator;
            var managerType = typeof(SPSDataEngine).Assembly.GetType("talnerex.SPS.DataLayer.Schema.Internal.SchemaManager");
            var manager = Activator.CreateInstance(managerType, Hidden, null, new object[] { "DefaultConnector", null }, null);
            managerType.GetMethod("ResetSchema", Hidden).Invoke(manager, null);
            foreach (var name in typeNames)
            {
                object types = managerType.GetProperty("ObjectTypes").GetValue(manager);
                types.GetType().GetMethod("Add", Hidden).Invoke(types, new[] { Activator.CreateInstance(typeof(ObjectType), Hidden, null, new object[] { Guid.NewGuid(), name, manager }, null) });
            }
            foreach (var name in classNames)
            {
                var objectClass = Activator.CreateInstance(typeof(ObjectClass), Hidden, null, new object[] { Guid.NewGuid(), name, manager }, null);
                managerType.GetMethod("AddClass").Invoke(manager, new[] { objectClass });
            }
            ((IDictionary)typeof(SPSDataEngine).GetField("_loadedSchemas", Hidden).GetValue(engine))["DefaultConnector"] = manager;
            typeof(SPSDataEngine).GetField("_isInitialized", Hidden).SetValue(engine, true);
            return true;
        }
    }
}
