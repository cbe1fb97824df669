/*
 * Tests WorkflowArgument in its two stored forms: DataContract XML and the JSON that
 * WorkflowArgumentsConverter writes. It also checks the factory methods of ObjectsCreator and the
 * before-data lookup of ComplianceRuleObjectActionContext.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Xunit;

namespace Valnonex.ServiceRepository.Contracts.Tests
{
    public class WorkflowArgumentTests
    {
        [Fact]
        public void ArgumentsSurviveDataContractRoundTrip()
        {
            var id = Guid.NewGuid();
            // Guid is given as a known type for the argument that holds the process id.
            var serializer = new DataContractSerializer(typeof(WorkflowArgument[]), new[] { typeof(Guid) });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new[] { new WorkflowArgument("BackgroundProcessId", id), new WorkflowArgument("QueueName", "Q") });
                stream.Position = 0;
                var read = (WorkflowArgument[])serializer.ReadObject(stream);
                // The arguments come back in the order in which they were written.
                Assert.Equal(new[] { "BackgroundProcessId", "QueueName" }, Array.ConvertAll(read, a => a.Name));
                Assert.Equal(id, read[0].Value);
                Assert.Equal("Q", read[1].Value);
            }
        }

        [Fact]
        public void StoredArgumentsAreReadBackAsWorkflowArguments()
        {
            var converter = new WorkflowArgumentsConverter();
            // The argument with a null value is dropped, so only "Count" comes back, and its value
            // compares equal to the int 3.
            var json = converter.CreateArgumentsJson(new[] { new WorkflowArgument("Count", 3), new WorkflowArgument("Skipped", null) });
            var read = converter.ReadArgumentsFromJson(json);
            var arg = Assert.IsType<WorkflowArgument>(Assert.Single(read));
            Assert.Equal("Count", arg.Name);
            Assert.Equal(3, arg.Value);
        }

        [Fact]
        public void CreatorBuildsReferencesAndArguments()
        {
            var creator = new ObjectsCreator();
            var typeId = Guid.NewGuid();
            var objectId = Guid.NewGuid();
            // The four arguments of CreateObjectReference land in order in Name, TypeId, ObjectId
            // and Type.
            var reference = Assert.IsType<ObjectReference>(creator.CreateObjectReference("Task", typeId, objectId, 2));
            Assert.Equal(new object[] { "Task", typeId, objectId, 2 }, new object[] { reference.Name, reference.TypeId, reference.ObjectId, reference.Type });
            Assert.IsType<WorkflowArgument>(creator.CreateArgument("A", 1));
        }

        /// <summary>
        /// BeforeData holds "Status"="Open", "Owner"=null and "STATUS"="Closed". "status" finds the
        /// first match, "Open", not the later "Closed". An argument whose value is null and a
        /// missing name both give the default.
        /// </summary>
        [Theory]
        [InlineData("status", "Open")]
        [InlineData("Owner", "fallback")]
        [InlineData("Missing", "fallback")]
        public void BeforeDataMatchesFirstNameIgnoringCase(string name, string expected)
        {
            Assert.Equal(expected, Context().GetBeforeData(name, "fallback"));
        }

        [Fact]
        public void MissingBeforeDataThrowsOnlyWithoutDefault()
        {
            // Without a default, an argument that is present but null returns null. A missing name
            // throws InvalidDataException, and so does a context that has no BeforeData at all.
            Assert.Null(Context().GetBeforeData<string>("Owner"));
            Assert.Throws<InvalidDataException>(() => Context().GetBeforeData<string>("Missing"));
            Assert.Throws<InvalidDataException>(() => new ComplianceRuleObjectActionContext().GetBeforeData<string>("Status"));
        }

        /// <summary>
        /// The order of the arguments matters, since the two spellings of Status carry different
        /// values.
        /// </summary>
        private static ComplianceRuleObjectActionContext Context()
        {
            return new ComplianceRuleObjectActionContext
            {
                BeforeData = new[] { new WorkflowArgument("Status", "Open"), new WorkflowArgument("Owner", null), new WorkflowArgument("STATUS", "Closed") }
            };
        }
    }
}
