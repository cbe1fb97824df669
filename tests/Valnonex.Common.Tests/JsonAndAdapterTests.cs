/*
 * Tests the JSON extension methods and the projection helpers. ItemAdapter reads Item through
 * ItemView and writes an anonymous object, so its effect is visible in the results. The adapter
 * test installs it through a JsonAdapterProvider set globally on JsonExtensions and restores an
 * empty provider afterwards. The projection tests map between objects, DataRows and nested
 * DataContract types, whose fields use columns named with the property name, an underscore and the
 * field name.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Valnonex.Common.DomainModel;
using Valnonex.Common.Json;
using Xunit;

namespace Valnonex.Common.Tests
{
    public enum Color { Red, Green }
    public class Item { public string Name { get; set; } public Color Color { get; set; } public int Size { get; set; } }
    public class SpecialItem : Item { }
    public class ItemView { public string Name { get; set; } public int Size { get; set; } }
    [DataContract] public class Address { public string City { get; set; } }
    public class Person { public string Name { get; set; } public Address Addr { get; set; } }

    public class ItemAdapter : IJsonAdapter<Item>
    {
        /// <summary>
        /// The non-generic entry point forwards to the generic one with Item.
        /// </summary>
        public object AdaptFromJson(Func<Type, dynamic> fromJsonFactory) => AdaptFromJson<Item>(fromJsonFactory);
        public bool CanReadType(Type type) => true;
        /// <summary>
        /// Asks the factory to read the JSON as ItemView and builds a new Item with the name
        /// upper-cased, so a result of BOX shows the adapter ran; Color is not copied.
        /// </summary>
        public TSource AdaptFromJson<TSource>(Func<Type, dynamic> fromJsonFactory) where TSource : Item
        {
            var view = (ItemView)fromJsonFactory(typeof(ItemView));
            return (TSource)new Item { Name = view.Name.ToUpperInvariant(), Size = view.Size };
        }
        /// <summary>
        /// Changes only Name on the given object and returns that same instance, which the test
        /// checks with Assert.Same.
        /// </summary>
        public TSource MapFromJson<TSource>(Func<Type, dynamic> fromJsonFactory, TSource source) where TSource : Item
        {
            source.Name = ((ItemView)fromJsonFactory(typeof(ItemView))).Name;
            return source;
        }
        /// <summary>
        /// Writes an object with a single adapted property instead of the Item's own fields.
        /// </summary>
        public object AdaptToJson(object source) => new { adapted = ((Item)source).Name };
        public bool CanWriteType(Type type) => true;
        public object AdaptToJson<TSource>(TSource source) where TSource : Item => AdaptToJson((object)source);
    }

    public class JsonAndAdapterTests
    {
        [Fact]
        public void JsonRoundTripWritesEnumNames()
        {
            string json = new Item { Name = "box", Color = Color.Green, Size = 3 }.ToJson();
            Assert.Contains("\"Green\"", json);
            var back = json.FromJson<Item>();
            // The enum is written as its name, and reading it back restores Green along with the
            // other two fields.
            Assert.Equal(("box", Color.Green, 3), (back.Name, back.Color, back.Size));
        }

        [Fact]
        public void JsonHelpersGoThroughRegisteredAdapters()
        {
            var provider = new JsonAdapterProvider();
            var adapter = new ItemAdapter();
            provider.Register(adapter);
            // The provider is global state, so it is reset in finally even when an assertion
            // fails.
            JsonExtensions.SetJsonAdapterProvider(provider);
            try
            {
                Assert.Equal("BOX", "{\"Name\":\"box\",\"Size\":2}".FromJson<Item>().Name);
                var existing = new Item { Size = 9 };
                // Size 9 and the instance itself are kept; only Name comes from the JSON.
                Assert.Same(existing, existing.MapFromJson("{\"Name\":\"n\"}"));
                Assert.Equal("n", existing.Name);
                // The writer adapter of a base class serves derived types too.
                Assert.Contains("\"adapted\"", new SpecialItem { Name = "s" }.ToJson());
                // Registering the same reader for Item a second time throws ApplicationException.
                Assert.Throws<ApplicationException>(() => provider.Register((IJsonReaderAdapter<Item>)adapter));

                // One UnRegister removes both roles, leaving no reader for Item and no writer for
                // the derived type.
                provider.UnRegister(adapter);
                Assert.Null(provider.GetReaderAdapter<Item>());
                Assert.Null(provider.GetWriterAdapter(typeof(SpecialItem)));
            }
            finally
            {
                JsonExtensions.SetJsonAdapterProvider(new JsonAdapterProvider());
            }
        }

        [Fact]
        public void TypeAdapterProjectsObjectsAndDataRows()
        {
            var view = new Item { Name = "box", Size = 4 }.ProjectedAs<ItemView>();
            Assert.Equal(("box", 4), (view.Name, view.Size));

            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Size", typeof(int));
            table.Rows.Add("row", 5);
            // Column names match property names, and each row becomes one ItemView.
            var fromRow = table.Rows.Cast<DataRow>().ProjectedAs<ItemView>().Single();
            Assert.Equal(("row", 5), (fromRow.Name, fromRow.Size));
        }

        [Fact]
        public void NestedDataContractIsMappedFromPrefixedColumns()
        {
            var table = PersonTable();
            table.Rows.Add("Ann", "Bonn");
            var person = table.Rows.Cast<DataRow>().ProjectedAs<Person>().Single();
            // Addr is built from the Addr_City column because Address carries DataContract; the
            // null-conditional makes a missing Addr fail on the value instead of throwing.
            Assert.Equal(("Ann", "Bonn"), (person.Name, person.Addr?.City));
        }

        [Fact]
        public void NestedDataContractIsMappedToPrefixedColumns()
        {
            var row = PersonTable().NewRow();
            new Person { Name = "Bob", Addr = new Address { City = "Kiel" } }.ProjectedAs(row);
            // The reverse direction fills the prefixed column from the nested object.
            Assert.Equal(("Bob", "Kiel"), (row["Name"], row["Addr_City"]));
        }

        private static DataTable PersonTable()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Addr_City", typeof(string));
            return table;
        }
    }
}
