/*
 * Checks ServiceCustomData.PreActions on a user commit of a service object: it rejects a validity
 * range that ends before it starts, after first adjusting some article fields. Start uses
 * reflection on SPSDataEngine's private members to build an in-memory schema: one service type
 * linked to two custom classes, registered under a SQL connector named DefaultConnector, with the
 * engine marked initialized. The static field runs Start once per test class. Fragment adds a
 * one-row table per class to the service's data set, as the data layer would load it.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using talnerex.Portal.WebUI.DlgControls.ServiceCommon;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    /// <summary>
    /// The service dialog's checks on saving, against a service type put in memory as the data layer loads it.
    /// </summary>
    public class ServiceCustomDataTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly Guid ServiceType = Start();

        private static Guid Start()
        {
            // The engine's schema as the database would load it: the service type with its two classes.
            var engine = SPSDataEngine.Instance();
            IConnectorCreator creator = new SqlConnectorCreator();
            creator.ConnectorName = "DefaultConnector";
            object connections = typeof(SPSDataEngine).GetField("_connectionManager", Hidden).GetValue(engine);
            ((IDictionary)connections.GetType().GetField("_connectorCreatorTable", Hidden).GetValue(connections))[creator.ConnectorName] = creator;
            var manager = new SchemaManager(creator.ConnectorName, null);
            manager.ResetSchema();
            var type = new ObjectType(Guid.NewGuid(), "SPSArticleTypeService", manager);
            manager.ObjectTypes.Add(type);
            foreach (string name in new[] { "SPSArticleClassBase", "SPSCommonClassBase" })
            {
                var objectClass = new ObjectClass(Guid.NewGuid(), name, manager) { ClassType = ObjectClassType.CustomClass };
                manager.AddClass(objectClass);
                // The first class added, SPSArticleClassBase, becomes the type's main class, and
                // later classes leave it in place.
                type.SchemaObjectClass = type.SchemaObjectClass ?? objectClass;
                type.AddObjectTypeToClassRelation(new ObjectTypeToClass(manager) { RelatedClass = objectClass, RelatedClassCardinality = Cardinality.One, ID = Guid.NewGuid() });
            }
            typeof(SPSDataEngine).GetMethod("AddToSchemas", Hidden).Invoke(engine, new object[] { manager });
            typeof(SPSDataEngine).GetField("_isInitialized", Hidden).SetValue(engine, true);
            return type.ID;
        }

        private static DataTable Fragment(SPSObject service, string name, params string[] columns)
        {
            DataTable table = service.ObjectDataSet.Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column);
            // Each table gets one empty row, which the test then fills with the service's current
            // values.
            table.Rows.Add(table.NewRow());
            return table;
        }

        [Fact]
        public void ServiceWithoutTargetTypeAllowsIdenticalInstancesAndChecksItsValidityRange()
        {
            // SPSObject is created through its non-public constructor. The type id and connector
            // name in its data set's extended properties then tie it to the in-memory schema.
            var service = (SPSObject)Activator.CreateInstance(typeof(SPSObject), true);
            service.ObjectDataSet.ExtendedProperties["DataSetContentGuid"] = ServiceType.ToString();
            service.ObjectDataSet.ExtendedProperties["DataSetSchemaContext"] = "DefaultConnector";
            Fragment(service, "SPSCommonClassBase", "State");
            DataRow article = Fragment(service, "SPSArticleClassBase", "Name", "ApplyCostCenterFrom", "SSPName", "TargetType",
                "ProvisioningProcess", "AllowIdenticalInstances", "CreateMultipleBookings", "SKU", "Software", "PaymentMethod",
                "UsedInTypeSPSArticleTypeService").Rows[0];
            // These two columns are typed as DateTime, while the columns added by name are string
            // columns.
            article.Table.Columns.Add("ActiveFrom", typeof(DateTime));
            article.Table.Columns.Add("ActiveUntil", typeof(DateTime));
            article["Name"] = "Mail";
            article["ApplyCostCenterFrom"] = 10;
            article["TargetType"] = 0;
            article["AllowIdenticalInstances"] = 0;
            article["CreateMultipleBookings"] = 0;
            article["ActiveFrom"] = new DateTime(2026, 2, 1);
            // ActiveUntil lies before ActiveFrom, so the range check must fail.
            article["ActiveUntil"] = new DateTime(2026, 1, 1);

            var error = Assert.Throws<Exception>(() => new ServiceCustomData(true, 0).PreActions(
                new ControlEventInfo(ControlInitiator.User, ControlEvent.UserClicksNormalCommitButton, Guid.Empty, service), null));

            Assert.Contains("ValidityRange", error.Message);
            // The values read back as strings. With TargetType 0, the dialog has switched
            // AllowIdenticalInstances on, kept CreateMultipleBookings off and copied Name into the
            // empty SSPName.
            Assert.Equal("1", article["AllowIdenticalInstances"]);
            Assert.Equal("0", article["CreateMultipleBookings"]);
            Assert.Equal("Mail", article["SSPName"]);
        }
    }
}
