/*
 * Builds a minimal schema in memory under a connector context of its own and registers it with the
 * data engine singleton. It then checks that the wizard's finish page fails, rather than skipping
 * an item it cannot write. The static field runs Start once for the class, before the test reaches
 * the engine. The test then hands the page a catalog object whose data set points at that schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using talnerex.Portal.WebUI.Wizards.AddCatalogItems;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    /// <summary>
    /// The add-catalog-items wizard's last page, against a catalog type put in memory as the data layer loads it.
    /// </summary>
    public class AddCatalogItemsTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private const string Context = "CatalogItemsConnector";
        private static readonly Guid CatalogType = Start();

        private static Guid Start()
        {
            // A schema context of its own, beside the one the service dialog's tests load.
            var engine = SPSDataEngine.Instance();
            // The creator goes straight into the engine's private connector table under the
            // context name, so the schema manager and the data set can both name this context.
            IConnectorCreator creator = new SqlConnectorCreator();
            creator.ConnectorName = Context;
            object connections = typeof(SPSDataEngine).GetField("_connectionManager", Hidden).GetValue(engine);
            ((IDictionary)connections.GetType().GetField("_connectorCreatorTable", Hidden).GetValue(connections))[creator.ConnectorName] = creator;
            var manager = new SchemaManager(creator.ConnectorName, null);
            manager.ResetSchema();
            var type = new ObjectType(Guid.NewGuid(), "SPSPortfolioType", manager);
            manager.ObjectTypes.Add(type);
            foreach (string name in new[] { "SPSPortfolioClassbase", "SVCPortfolioClassServiceItem" })
            {
                var objectClass = new ObjectClass(Guid.NewGuid(), name, manager) { ClassType = ObjectClassType.CustomClass };
                manager.AddClass(objectClass);
                // The first class, SPSPortfolioClassbase, becomes the type's schema class, and the
                // null-coalescing assignment keeps it when the second class is added.
                type.SchemaObjectClass = type.SchemaObjectClass ?? objectClass;
                type.AddObjectTypeToClassRelation(new ObjectTypeToClass(manager) { RelatedClass = objectClass, RelatedClassCardinality = Cardinality.One, ID = Guid.NewGuid() });
            }
            // Both private members are reached by reflection: AddToSchemas registers the manager
            // with the engine, and the initialized flag is set as though the engine had loaded its
            // schemas.
            typeof(SPSDataEngine).GetMethod("AddToSchemas", Hidden).Invoke(engine, new object[] { manager });
            typeof(SPSDataEngine).GetField("_isInitialized", Hidden).SetValue(engine, true);
            return type.ID;
        }

        [Fact]
        public void AnItemThatCannotBeWrittenFailsTheCompletionInsteadOfBeingDropped()
        {
            // Created through its non-public constructor; the extended properties tie the data set
            // to the in-memory type and the context registered in Start.
            var catalog = (SPSObject)Activator.CreateInstance(typeof(SPSObject), true);
            catalog.ObjectDataSet.ExtendedProperties["DataSetContentGuid"] = CatalogType.ToString();
            catalog.ObjectDataSet.ExtendedProperties["DataSetSchemaContext"] = Context;
            DataTable portfolio = catalog.ObjectDataSet.Tables.Add("SPSPortfolioClassbase");
            portfolio.Columns.Add("ID", typeof(Guid));
            portfolio.Rows.Add(Guid.NewGuid());
            // the item table lacks the Visible column that every item writes
            DataTable items = catalog.ObjectDataSet.Tables.Add("SVCPortfolioClassServiceItem");
            foreach (string column in new[] { "ID", "UsedInTypeSPSPortfolioType", "Service", "CustomPrice", "ServiceGroup" })
                items.Columns.Add(column, typeof(object));
            // Made without running its constructor, so no page setup runs; only CreateCatalogItems
            // is called.
            var page = (FinishPage)FormatterServices.GetUninitializedObject(typeof(FinishPage));

            Assert.Throws<ArgumentException>(() => page.CreateCatalogItems(catalog,
                new List<CatalogItem> { new CatalogItem { Level = 1, ServiceId = Guid.NewGuid(), Visible = true } }));
            // The failed write leaves no partly added row behind.
            Assert.Empty(items.Rows);
        }
    }
}
