/*
 * Checks JSON round trips of workflow contracts: a CommonProcessRecord with input arguments and
 * related object references, bookmark arguments through InputArgumentsConverter, and the tracking
 * serializer's length limit. InputArgumentsConverter leaves argument creation to a subclass. The
 * nested ArgumentConverter supplies a concrete Argument, and the record tests register it in the
 * container before serializing. Arguments builds the input, and AssertArguments states what must
 * come back.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Valnonex.Hosting.Contracts;
using Valnonex.Workflows.Contracts.Data;
using Valnonex.Workflows.Contracts.Monitoring;
using Valnonex.Workflows.Contracts.Process;
using Xunit;

namespace Valnonex.Workflows.Contracts.Tests
{
    public class WorkflowsContractsTests
    {
        /// <summary>
        /// Minimal IWorkflowArgument the converter creates when reading arguments back.
        /// </summary>
        public class Argument : IWorkflowArgument
        {
            public string Name { get; set; }

            public object Value { get; set; }
        }

        public class ArgumentConverter : InputArgumentsConverter
        {
            /// <summary>
            /// Hook the base converter calls for each argument it reads; the name and value come
            /// from the JSON.
            /// </summary>
            protected override IWorkflowArgument Create(string name, object value)
            {
                return new Argument { Name = name, Value = value };
            }
        }

        /// <summary>
        /// A new array on every call, so no test shares instances: an int, a DateTime, a null value
        /// and text with markup characters.
        /// </summary>
        private static IWorkflowArgument[] Arguments()
        {
            return new IWorkflowArgument[]
            {
                new Argument { Name = "Count", Value = 42 },
                new Argument { Name = "Due", Value = new DateTime(2024, 5, 6, 7, 8, 9) },
                new Argument { Name = "Skipped", Value = null },
                new Argument { Name = "Title", Value = "a <b> & c" },
            };
        }

        private static void AssertArguments(IWorkflowArgument[] actual)
        {
            // "Skipped" had a null value and is missing after the round trip; the other names keep
            // their order.
            Assert.Equal(new[] { "Count", "Due", "Title" }, actual.Select(a => a.Name));
            // Values keep their CLR types: 42 must read back as an int rather than a long, and Due
            // as a DateTime, or object equality fails.
            Assert.Equal(new object[] { 42, new DateTime(2024, 5, 6, 7, 8, 9), "a <b> & c" }, actual.Select(a => a.Value));
        }

        [Fact]
        public void ProcessRecordRoundTripsThroughJsonWithTheRegisteredArgumentConverter()
        {
            // Makes the test converter the container's InputArgumentsConverter, which the record's
            // JSON handling reads arguments with.
            ContainerFactory.Container.RegisterType<InputArgumentsConverter, ArgumentConverter>();
            var objectId = Guid.NewGuid();
            var record = new CommonProcessRecord
            {
                Name = "Approve",
                InputArguments = Arguments(),
                RelatedObjects = new IObjectReference[] { new ObjectReference { ObjectId = objectId, Name = "PC-1", Type = 3 } },
            };

            // Default Json.NET settings; the record's own conversion must carry the
            // interface-typed arguments and references.
            var copy = JsonConvert.DeserializeObject<CommonProcessRecord>(JsonConvert.SerializeObject(record));

            Assert.Equal("Approve", copy.Name);
            AssertArguments(copy.InputArguments);
            var related = Assert.Single(copy.RelatedObjects);
            Assert.Equal(objectId, related.ObjectId);
            Assert.Equal("PC-1", related.Name);
            Assert.Equal(3, related.Type);
        }

        [Fact]
        public void BookmarkArgumentsRoundTripArgumentArraysPlainValuesAndNull()
        {
            var converter = new ArgumentConverter();

            // The cast is needed because DeserializeBookmarkArgument returns object; an argument
            // array comes back as IWorkflowArgument[].
            AssertArguments((IWorkflowArgument[])converter.DeserializeBookmarkArgument(converter.SerializeBookmarkArgument(Arguments())));
            // A plain decimal reads back as a decimal, so 12.5m compares equal.
            Assert.Equal(12.5m, converter.DeserializeBookmarkArgument(converter.SerializeBookmarkArgument(12.5m)));
            Assert.Null(converter.DeserializeBookmarkArgument(converter.SerializeBookmarkArgument(null)));
            // An empty string reads as null, just as a serialized null does.
            Assert.Null(converter.DeserializeBookmarkArgument(""));
            Assert.Null(converter.ReadArgumentsFromJson(converter.CreateArgumentsJson(null)));
        }

        /// <summary>
        /// Declared in the test assembly, outside the converter's assembly, so reading it back
        /// needs the value's type recorded in the JSON.
        /// </summary>
        public class Probe
        {
            public string Text { get; set; }
        }

        [Fact]
        public void BookmarkValueOfATypeFromAnotherAssemblyIsReadBack()
        {
            var converter = new ArgumentConverter();

            var read = converter.DeserializeBookmarkArgument(converter.SerializeBookmarkArgument(new Probe { Text = "t" }));

            Assert.Equal("t", Assert.IsType<Probe>(read).Text);
        }

        [Fact]
        public void ProcessRecordWithoutInputArgumentsRoundTrips()
        {
            ContainerFactory.Container.RegisterType<InputArgumentsConverter, ArgumentConverter>();

            // A record without arguments keeps InputArguments null rather than an empty array.
            var copy = JsonConvert.DeserializeObject<CommonProcessRecord>(JsonConvert.SerializeObject(new CommonProcessRecord { Name = "Approve" }));

            Assert.Equal("Approve", copy.Name);
            Assert.Null(copy.InputArguments);
        }

        [Fact]
        public void TrackingSerializerWritesCompactJsonAndRefusesWhatExceedsTheLimit()
        {
            var variables = new[] { new Variable { Name = "x", VariableType = VariableType.Argument, Value = 1 } };
            var serializer = new TrackingObjectJsonSerializer();

            string json = serializer.Serialize(variables);
            // Compact output with no whitespace, and the enum written by name.
            Assert.Equal("[{\"Name\":\"x\",\"VariableType\":\"Argument\",\"Value\":1}]", json);

            // Init sets a length limit: at json.Length + 1 the same text comes back, and at
            // json.Length - 1 Serialize returns null instead of truncating or throwing.
            serializer.Init(json.Length + 1);
            Assert.Equal(json, serializer.Serialize(variables));
            serializer.Init(json.Length - 1);
            Assert.Null(serializer.Serialize(variables));
        }

        [Fact]
        public void RecordDetailsDtoDropsVariablesTheSerializerRefuses()
        {
            // The 100-character value makes the serialized variables longer than the limit of 50
            // set later.
            var details = new RecordDetails { ActivityName = "Wait", Variables = new[] { new Variable { Name = "long", Value = new string('v', 100) } } };
            var serializer = new TrackingObjectJsonSerializer();

            // Before Init there is no limit, and the DTO keeps the very same array instance.
            Assert.Same(details.Variables, new RecordDetailsDto(details, serializer).Variables);
            serializer.Init(50);
            // After Init(50) the DTO drops the variables but keeps its other fields.
            var dto = new RecordDetailsDto(details, serializer);
            Assert.Null(dto.Variables);
            Assert.Equal("Wait", dto.ActivityName);
        }
    }
}
