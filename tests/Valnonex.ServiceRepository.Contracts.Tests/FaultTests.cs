/*
 * Sends each fault contract through DataContractSerializer and checks that its payload, a
 * component id or an error code, survives the trip.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Valnonex.ServiceRepository.Contracts.Faults;
using Xunit;

namespace Valnonex.ServiceRepository.Contracts.Tests
{
    public class FaultTests
    {
        /// <summary>
        /// Writes the fault to a memory stream, then rewinds it to position 0 so that ReadObject
        /// starts at the beginning and not at the end of what was written.
        /// </summary>
        private static T ThroughXml<T>(T fault)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, fault);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void ComponentFaultCarriesTheComponentId()
        {
            var id = Guid.NewGuid();
            Assert.Equal(id, ThroughXml(new ComponentFaultInfo { ComponentId = id }).ComponentId);
        }

        [Fact]
        public void AssemblyOperationFaultCarriesItsErrorCode()
        {
            Assert.Equal(RepositoryAssemblyOperationErrorCode.AssemblyIdNotFound, ThroughXml(new RepositoryAssemblyOperationFault { ErrorCode = RepositoryAssemblyOperationErrorCode.AssemblyIdNotFound }).ErrorCode);
        }

        [Fact]
        public void PublishFaultCarriesItsErrorCode()
        {
            Assert.Equal(RepositoryPublishErrorCode.AgentNotStarted, ThroughXml(new RepositoryPublishFault { ErrorCode = RepositoryPublishErrorCode.AgentNotStarted }).ErrorCode);
        }
    }
}
