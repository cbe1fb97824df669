/*
 * Drives the service wrappers for inventory, core and SWM against the shared fake server from the
 * collection fixture and checks paging, row order, UTC dates, task status polling and how server
 * faults come back as exceptions. Each test builds its own wrapper from the fixture's connection
 * data and closes it when done.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using talnerex.Empirum.Api;
using talnerex.Empirum.Api.Service;
using talnerex.Empirum.Api.Service.V12Sp1;
using Valnonex.Empirum.Api.Service;
using Xunit;

namespace talnerex.Tests
{
    /// <summary>
    /// xUnit injects the collection's single FakeServerFixture into the constructor below.
    /// </summary>
    [Collection("fake deployment server")]
    public class ServiceWrapperTests
    {
        private readonly ServiceConnectionInfo _connection;

        public ServiceWrapperTests(FakeServerFixture server)
        {
            _connection = server.Connection;
        }

        /// <summary>
        /// Asks for pages from row 0 on, moving the start row by the size of each page, and returns
        /// the total once a page comes back empty; with one row per page, N rows take N+1 calls and
        /// return N.
        /// </summary>
        private static int PageToEnd<T>(Func<int, IList<T>> getPage)
        {
            var row = 0;
            IList<T> page;
            while ((page = getPage(row)).Count > 0)
                row += page.Count;
            return row;
        }

        [Fact]
        public void Inventory_PagesClientsAndDevicesUntilTheEmptyPage()
        {
            var inventory = new ServiceWrapperInventory(_connection);
            try
            {
                // The fake serves the rows after LastID -1 .. 9 one by one, then an empty page.
                Assert.Equal(talnerex.Empirum.Api.ServiceTestStubs.ServiceRunner.RecordsCount + 1, PageToEnd(inventory.GetClientInfo));
                // Method groups convert to the Func PageToEnd expects, with T taken from the
                // wrapper method's element type.
                Assert.Equal(talnerex.Empirum.Api.ServiceTestStubs.ServiceRunner.RecordsCount + 1, PageToEnd(inventory.GetInventoryForDevices));
            }
            finally
            {
                // CloseGetClientInfo runs before Close, in finally so the wrapper is released even
                // when an assert fails.
                inventory.CloseGetClientInfo();
                inventory.Close();
            }
        }

        [Fact]
        public void Inventory_ComputerBasicInventoryComesInUtc()
        {
            var inventory = new ServiceWrapperInventory(_connection);
            var page = inventory.GetComputerBasicInventory(0);
            inventory.Close();

            Assert.Equal("Domain", Assert.Single(page).Domain);
            // The date must carry DateTimeKind.Utc, not only a UTC value.
            Assert.Equal(DateTimeKind.Utc, page[0].LastScanDate.Kind);
        }

        [Fact]
        public void Inventory_RowOutOfSequenceIsRefusedBeforeTheCall()
        {
            // The wrapper expects rows in sequence from 0: 1 before 0 and 2 right after 0 are both
            // refused, while 0 and then 1 succeed.
            var inventory = new ServiceWrapperInventory(_connection);
            Assert.Throws<ApplicationException>(() => inventory.GetBIOSInformation(1));
            Assert.Single(inventory.GetBIOSInformation(0));
            Assert.Throws<ApplicationException>(() => inventory.GetBIOSInformation(2));
            Assert.Single(inventory.GetBIOSInformation(1));
            inventory.Close();
        }

        [Theory]
        [InlineData("Domain", "PC1", 1)]
        [InlineData("Domain", "Name", -1)]
        public void Core_GetClientID_UnknownClientBecomesEmpirumException(string domain, string name, int expected)
        {
            var core = new ServiceWrapperCore(_connection);
            try
            {
                // A positive expected id means the client is known; any other value means the call
                // must throw.
                if (expected > 0)
                {
                    Assert.Equal(expected, core.GetClientID(domain, name));
                    return;
                }
                var e = Assert.Throws<EmpirumException>(() => core.GetClientID(domain, name));
                Assert.Contains("Unknown user", e.Message);
            }
            finally
            {
                core.Close();
            }
        }

        [Fact]
        public void Swm_ListsPackagesAndBundles()
        {
            var swm = new ServiceWrapperSWM(_connection);
            // The SWM wrapper is opened explicitly before its calls, unlike the inventory and core
            // wrappers here.
            swm.Open();
            var package = Assert.Single(swm.GetSoftwarePackage(0));
            var bundle = Assert.Single(swm.GetSoftwareBundle(0));
            swm.Close();

            Assert.Equal("SoftwareID", package.SoftwareID);
            Assert.Equal("ClassName", bundle.ClassName);
        }

        [Fact]
        public void Swm_ReinstallSoftware_TaskStatusFollowsTheServer()
        {
            var swm = new ServiceWrapperSWM(_connection);
            swm.Open();
            var trackingId = swm.ReinstallSoftware(5, "package");
            swm.Close();

            // A second wrapper polls the tracking id, and each poll moves the status on: Unknown,
            // Running, then Finished.
            var core = new ServiceWrapperCore(_connection);
            Assert.Equal(Valnonex.Empirum.Api.Service.TaskStatus.Unknown, core.GetTaskStatus(trackingId).Status);
            Assert.Equal(Valnonex.Empirum.Api.Service.TaskStatus.Running, core.GetTaskStatus(trackingId).Status);
            Assert.Equal(Valnonex.Empirum.Api.Service.TaskStatus.Finished, core.GetTaskStatus(trackingId).Status);
            core.Close();
        }

        [Fact]
        public void Swm_ReinstallSoftware_OtherFaultIsNotRetriedAsBundle()
        {
            var swm = new ServiceWrapperSWM(_connection);
            swm.Open();
            // The server's fault surfaces as one EmpirumException whose message includes the fault
            // reason.
            var e = Assert.Throws<EmpirumException>(() => swm.ReinstallSoftware(0, "0"));
            swm.Close();

            Assert.Contains("Reason:Error", e.Message);
        }

        [Fact]
        public void Core_FaultWithoutServiceFaultPassesThrough()
        {
            var core = new ServiceWrapperCore(_connection);
            // Assert.Throws needs the exact type, so this proves a plain FaultException, neither
            // wrapped in EmpirumException nor a typed FaultException<T>.
            Assert.Throws<FaultException>(() => core.GetTaskStatus("no such task"));
            core.Close();
        }
    }
}
