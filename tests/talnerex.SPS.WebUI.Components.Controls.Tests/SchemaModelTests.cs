/*
 * Builds a schema in memory and installs it into the SPSDataEngine singleton through private
 * fields, so controls that read the schema run without a database. Start runs once, through the
 * static field initializer, before any test reads Incident. The tests then share that one schema
 * and the engine state it set. The search tree test checks how attributes and relations become
 * nodes. The script path test checks which folder holds a type's client checks, according to its
 * protection level; it changes ProtectionLevel on the shared type, and that change remains for
 * later tests.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Components.Controls.Trees;
using talnerex.SPS.WebUI.Components.Forms;
using Xunit;
using SchemaType = talnerex.SPS.DataLayer.Schema.AttributeType;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    /// <summary>
    /// Controls that read the schema, against a schema put in memory as the data layer loads it:
    /// Person 1:N Ticket (Ticket.Owner), a type Incident on Ticket.
    /// </summary>
    public class SchemaModelTests
    {
        /// <summary>
        /// Binding flags for the private instance fields that are read and set below.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly ObjectType Incident = Start();

        /// <summary>
        /// The connector creator is registered under DefaultConnector before a SchemaManager naming
        /// that connector is built and its DefaultDataConnector is used for tables. The engine is
        /// marked initialized only after the manager is stored among its loaded schemas.
        /// </summary>
        private static ObjectType Start()
        {
            var engine = SPSDataEngine.Instance();
            object connections = typeof(SPSDataEngine).GetField("_connectionManager", Hidden).GetValue(engine);
            IConnectorCreator creator = new SqlConnectorCreator();
            creator.ConnectorName = "DefaultConnector";
            ((IDictionary)connections.GetType().GetField("_connectorCreatorTable", Hidden).GetValue(connections))["DefaultConnector"] = creator;
            var manager = new SchemaManager("DefaultConnector", null);
            manager.ResetSchema();
            ObjectClass person = Class(manager, "Person", "Name"), ticket = Class(manager, "Ticket", "State", "Owner");
            // Person gets no stored column for the link: Tickets is a VirtualRelationEnd
            // attribute, and the one-to-many relation joins it to Ticket's existing Owner
            // attribute.
            var tickets = new ObjectAttribute(Guid.NewGuid(), "Tickets", person, SchemaType.VirtualRelationEnd, AttributeProxyRole.NotForProxy, AttributeAllowNull.AllowNull, manager);
            new ObjectRelation(Guid.NewGuid(), "Person-Ticket", tickets, null, ticket.AttributeTable["Owner"], null, ObjectRelationType.OneToMany, manager);
            // Incident is a type over the Ticket class. It is added to ObjectTypes, linked to
            // Ticket with cardinality One, and then given Ticket's relation attributes.
            var incident = new ObjectType(Guid.NewGuid(), "Incident", manager) { SchemaObjectClass = ticket };
            manager.ObjectTypes.Add(incident);
            incident.AddObjectTypeToClassRelation(new ObjectTypeToClass(manager) { RelatedClass = ticket, RelatedClassCardinality = Cardinality.One, ID = Guid.NewGuid() });
            incident.SetRelationAttributes(ticket);
            ((IDictionary)typeof(SPSDataEngine).GetField("_loadedSchemas", Hidden).GetValue(engine))["DefaultConnector"] = manager;
            // With the manager stored under DefaultConnector and _isInitialized set, the engine
            // reports itself initialized with this schema.
            typeof(SPSDataEngine).GetField("_isInitialized", Hidden).SetValue(engine, true);
            return incident;
        }

        /// <summary>
        /// Creates a custom class with a primary table of the same name. Each attribute, with ID
        /// always first, is a string stored in a column named after it.
        /// </summary>
        private static ObjectClass Class(SchemaManager manager, string name, params string[] attributes)
        {
            var objectClass = new ObjectClass(Guid.NewGuid(), name, manager) { ClassType = ObjectClassType.CustomClass };
            var table = new SchemaDataTable(name, SchemaDataTable.TableType.PrimaryTable, manager.DefaultDataConnector, manager);
            foreach (string attribute in new[] { "ID" }.Concat(attributes))
                new ObjectAttribute(Guid.NewGuid(), attribute, objectClass, SchemaType.StringType, AttributeProxyRole.ForProxy, AttributeAllowNull.AllowNull, manager) { StoredInSchemaDataAttribute = new SchemaDataAttribute(attribute, table, manager) };
            manager.AddClass(objectClass);
            return objectClass;
        }

        /// <summary>
        /// Supplies a BaseTree for SearchCreate's protected searchTree field, so loading has a tree
        /// to fill, and exposes its first node as Root.
        /// </summary>
        private class SearchCreateTree : SearchCreate
        {
            public SearchCreateTree() { searchTree = new BaseTree(); }
            public Node Root { get { return searchTree.Nodes[0]; } }
        }

        /// <summary>
        /// Finds a direct child by its exact text. The xUnit exception names the missing node in
        /// the test output.
        /// </summary>
        private static Node Child(Node parent, string text)
        {
            foreach (Node node in parent.Nodes)
                if (node.Text == text) return node;
            throw new Xunit.Sdk.XunitException("no node " + text);
        }

        [Fact]
        public void SearchCreate_PlainAttributesAreLeavesAndRelationsOpenTheirClass()
        {
            var control = new SearchCreateTree();
            control.LoadSearchTree(Incident.SchemaObjectClass.ID, "Ticket");

            // A relation attribute is shown as 'name (virtual: target class)' and has a check box.
            // A plain attribute such as State has no children, while Owner opens Person, whose
            // Tickets leads back to Ticket.
            Node owner = Child(control.Root, "Owner (virtual: Person)");
            Assert.Equal(CheckBoxes.True, owner.CheckBox);
            Assert.Empty(Child(control.Root, "State").Nodes);
            Assert.Empty(Child(owner, "Name").Nodes);
            Assert.Equal(CheckBoxes.True, Child(owner, "Tickets (virtual: Ticket)").CheckBox);
        }

        /// <summary>
        /// Custom types resolve under /SPS/User/DlgControls and customizable ones under
        /// /SPS/DlgControls, each in a folder named after the type.
        /// </summary>
        [Theory]
        [InlineData(ProtectionLevel.Custom, "/SPS/User/DlgControls/Incident/ClientDataChecks.js")]
        [InlineData(ProtectionLevel.Customizable, "/SPS/DlgControls/Incident/ClientDataChecks.js")]
        public void ClientDataChecks_OfACustomerTypeComeFromTheUserFolder(ProtectionLevel level, string expected)
        {
            Incident.ProtectionLevel = level;
            Assert.Equal(expected, AvailableJScriptPath.GetSPSJScriptTypePathRelated(Incident.ID));
            // The physical path drops the leading '/SPS' (Substring(4)) and turns slashes into
            // backslashes under the given root, e.g.
            // C:\web\User\DlgControls\Incident\ClientDataChecks.js. A null root throws.
            Assert.Equal(@"C:\web" + expected.Substring(4).Replace('/', '\\'), AvailableJScriptPath.GetSPSJScriptTypePath(@"C:\web", Incident.ID));
            Assert.Throws<ArgumentNullException>(() => AvailableJScriptPath.GetSPSJScriptTypePath(null, Incident.ID));
        }
    }
}
