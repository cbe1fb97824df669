/*
 * Checks how OperationDescriptor maps its HTTP method text to a numeric code and back, and that
 * ServiceInfo reports the bitwise union of the operation types of its operations.
 */
using System.Collections.Generic;
using Valnonex.Services.Description.Contracts;
using Xunit;

namespace Valnonex.Services.Description.Contracts.Tests
{
    public class OperationDescriptionTests
    {
        /// <summary>
        /// GET, POST, PUT and DELETE map to 1 to 4. PATCH also maps to 1, so setting code 1 gives
        /// "GET", which is why the last assert expects "GET" for code 1.
        /// </summary>
        [Theory]
        [InlineData("GET", 1)]
        [InlineData("POST", 2)]
        [InlineData("PUT", 3)]
        [InlineData("DELETE", 4)]
        [InlineData("PATCH", 1)]
        public void HttpMethodCodeRoundTripsKnownMethods(string method, int code)
        {
            var descriptor = new OperationDescriptor { HttpMethod = method };
            Assert.Equal(code, descriptor.GetHttpMethodCode());

            var copy = new OperationDescriptor();
            copy.SetHttpMethodCode(code);
            Assert.Equal(code == 1 ? "GET" : method, copy.HttpMethod);
        }

        [Fact]
        public void ServiceReportsTheUnionOfItsOperations()
        {
            var service = new ServiceInfo
            {
                Operations = new List<OperationDescriptor>
                {
                    new OperationDescriptor { SupportedOperation = OperationType.GetObject },
                    new OperationDescriptor { SupportedOperation = OperationType.Insert },
                }
            };
            // The two flags are combined with OR, and an empty operation list gives None.
            Assert.Equal(OperationType.GetObject | OperationType.Insert, service.SupportedOperationTypes);
            Assert.Equal(OperationType.None, new ServiceInfo { Operations = new OperationDescriptor[0] }.SupportedOperationTypes);
        }
    }
}
