/*
 * Tests XmlSerializedValue, which turns a dictionary of named values into wrappers that record
 * each type name and turns them back, also for a type declared in the test assembly. It also
 * checks how ColumnInfo falls back for its alias and how it compares.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceRepository.Contracts.Components.PowerShell;
using Xunit;

namespace Valnonex.ServiceRepository.Contracts.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void PowerShellVariablesRoundTrip()
        {
            // Each value is wrapped with the full CLR type name of its runtime type, for example
            // "System.Int32" for 5. The null entry reads back as null.
            var serialized = XmlSerializedValue.SerializeValuesDictionary(new Dictionary<string, object> { { "Count", 5 }, { "Names", new[] { "a", "b" } }, { "None", null } });
            Assert.Equal(typeof(int).FullName, ((XmlSerializedValue)serialized["Count"]).TypeName);

            // Values that came over the wire as JSON objects are read the same way.
            serialized["Count"] = JObject.FromObject(serialized["Count"]);
            var values = XmlSerializedValue.DeserializeValuesDictionary(serialized);

            Assert.Equal(5, values["Count"]);
            Assert.Equal(new[] { "a", "b" }, values["Names"]);
            Assert.Null(values["None"]);
            // A wrapper that has a type name but no serialized data reads back as null.
            Assert.Null(XmlSerializedValue.DeserializeValue(new XmlSerializedValue { TypeName = typeof(int).FullName }));
        }

        public class Probe
        {
            public string Text { get; set; }
        }

        [Fact]
        public void ValueOfATypeFromAnotherAssemblyRoundTrips()
        {
            // Probe is nested in this test class, so reading it back needs its type resolved from
            // outside the contracts assembly.
            var read = XmlSerializedValue.DeserializeValue(XmlSerializedValue.SerializeValue(new Probe { Text = "t" }));
            Assert.Equal("t", Assert.IsType<Probe>(read).Text);
        }

        [Theory]
        [InlineData("Id", null, "Id", "Id as Id")]
        [InlineData("Id", "Key", "Key", "Id as Key")]
        public void ColumnAliasFallsBackToName(string name, string alias, string expectedAlias, string text)
        {
            // A null alias falls back to the name, and ToString prints "name as alias".
            var column = new ColumnInfo(name, alias);
            Assert.Equal(expectedAlias, column.Alias);
            Assert.Equal(text, column.ToString());
            // Equality looks only at the alias: a column named "Other" with the same alias is
            // equal, and the lower-cased alias is not, so the comparison is case sensitive.
            Assert.True(column.Equals(new ColumnInfo("Other", expectedAlias)));
            Assert.False(column.Equals(new ColumnInfo(expectedAlias.ToLower())));
        }
    }
}
