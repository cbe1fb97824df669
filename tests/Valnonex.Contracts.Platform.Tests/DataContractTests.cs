/*
 * Round-trips platform data contracts through DataContractSerializer and
 * DataContractJsonSerializer to check which members survive. ThroughXml and ThroughJson write a
 * value to a memory stream and read it back as the same type. The XML serializer gets DBNull and
 * JsonDataRow arrays as known types so rows with empty cells can pass. Other tests check the WCF
 * operations of the dashboard data service and that a clone of sync settings is independent of the
 * original.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Valnonex.Contracts.Platform.Connector;
using Valnonex.Contracts.Platform.Connector.Ldap;
using Valnonex.Contracts.Platform.Dashboard;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.Platform.DataSource;
using Valnonex.Contracts.Platform.General;
using Valnonex.Contracts.Platform.Localization;
using Xunit;

namespace Valnonex.Contracts.Platform.Tests
{
    public class DataContractTests
    {
        private static T ThroughXml<T>(T value)
        {
            // The known types let DBNull cell values and JsonDataRow arrays be written and read
            // back.
            var serializer = new DataContractSerializer(typeof(T), new[] { typeof(DBNull), typeof(JsonDataRow[]) });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinding makes ReadObject start at the beginning of what was just written.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private static T ThroughJson<T>(T value)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void DashboardDefinitionKeepsItsDataSourceKind()
        {
            var definition = new DashboardDefinitionInfo
            {
                ID = Guid.NewGuid(),
                Name = "Tickets",
                CategoryId = Guid.NewGuid(),
                Source = new RestDataSource { Url = "http://localhost/data", Account = "me", Password = "secret" }
            };

            // After JSON, the concrete RestDataSource must come back, while Password and
            // CategoryId are expected to be left out of the JSON form.
            var copy = ThroughJson(definition);

            var source = Assert.IsType<RestDataSource>(copy.Source);
            Assert.Equal(DataSourceType.Rest, source.Type);
            Assert.Equal("http://localhost/data", source.Url);
            Assert.Null(source.Password);
            Assert.Null(copy.CategoryId);
            Assert.Equal(definition.ID, copy.ID);

            // The full definition built from the same object keeps CategoryId and the source type
            // through XML.
            var full = ThroughXml(new DashboardWidgetFullDefinitionInfo(definition));
            Assert.Equal(definition.CategoryId, full.CategoryId);
            Assert.IsType<RestDataSource>(full.Source);
        }

        [Fact]
        public void JsonDataRowsCarryColumnsAndEmptyValues()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add("first", DBNull.Value);
            var set = new DataSet();
            set.Tables.Add(table);
            // The table name is what the table is looked up by after the round trip.
            table.TableName = "Items";

            // Mono's DataContractJsonSerializer cannot read ISerializable types back, so the JSON
            // form is checked as written and the round trip goes through the XML serializer.
            var json = new DataContractJsonSerializer(typeof(JsonDataRow), new[] { typeof(DBNull) });
            using (var stream = new MemoryStream())
            {
                json.WriteObject(stream, new JsonDataRow(table.Rows[0]));
                // Columns become properties by name, and a DBNull cell is written as an object
                // with a __type hint.
                Assert.Equal("{\"Name\":\"first\",\"Count\":{\"__type\":\"DBNull:#System\"}}", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }

            // Row rebuilds a DataRow in which the empty cell is still DBNull.
            var row = ThroughXml(new[] { new JsonDataRow(table.Rows[0]) })[0].Row;
            Assert.Equal("first", row["Name"]);
            Assert.Equal(DBNull.Value, row["Count"]);

            var items = ThroughXml(new JsonDataSet(set)).DataSet.Tables["Items"];
            Assert.Equal(1, items.Rows.Count);
            Assert.Equal("first", items.Rows[0]["Name"]);
        }

        [Fact]
        public void ConnectorRunInfoCarriesThePassword()
        {
            // Unlike the dashboard source's password, a SecureData password must survive
            // serialization.
            var copy = ThroughXml(new ConnectorRunInfo { UserName = "admin", Password = new SecureData("pw") });
            Assert.Equal("admin", copy.UserName);
            Assert.Equal("pw", copy.Password.Value);
        }

        [Fact]
        public void LocalizedStringKeepsItsLocalizations()
        {
            var copy = ThroughXml(new LocalizedString { Value = "Hello", Localizations = new[] { new LanguageString { Lcid = 1031, Value = "Hallo" } } });
            var german = Assert.Single(copy.Localizations);
            Assert.Equal((1031, "Hallo"), (german.Lcid, german.Value));
        }

        [Fact]
        public void ConnectorDiagnosisIssueListPassesTheSerializer()
        {
            var issue = new ConnectorDiagnosisIssue(Guid.NewGuid(), Guid.NewGuid(), "Server", "unreachable");
            // The issue list serializes as a collection, and its single issue keeps its object id.
            var copy = ThroughXml(new ConnectorDiagnosisIssueList { issue });
            Assert.Equal(issue.ConnectorObjectId, Assert.Single(copy).ConnectorObjectId);
        }

        [Fact]
        public void DashboardCategoriesAndEditPermissionsAreServiceOperations()
        {
            // ContractDescription reflects the service contract, so the lookups fail unless both
            // methods are declared as operations.
            var contract = System.ServiceModel.Description.ContractDescription.GetContract(typeof(IDashboardDataService));
            Assert.NotNull(contract.Operations.Find("GetDashboardCategories"));
            Assert.NotNull(contract.Operations.Find("HasEditPermissions"));
        }

        [Fact]
        public void SyncSettingsCloneIsIndependent()
        {
            var settings = new ConfigurationSyncSettings { EnableAccountSynchronization = true, ConfirmationRequired = true };
            // The clone goes through ICloneable. Changing the original afterwards must not touch
            // the copy, and flags that were never set stay false.
            var clone = (ConfigurationSyncSettings)((ICloneable)settings).Clone();
            settings.EnableAccountSynchronization = false;

            Assert.True(clone.EnableAccountSynchronization);
            Assert.True(clone.ConfirmationRequired);
            Assert.False(clone.EnableGroupSynchronization);
        }
    }
}
