/*
 * Hosts, for tests, one WCF service over net.tcp on a free loopback port that answers the backup,
 * core, inventory and SWM contracts by forwarding each call to the matching stub service.
 * FakeServerFixture finds the port, adds four endpoints that share one listen URI, opens the host,
 * then patches its listeners by reflection and publishes the connection data the wrappers under
 * test use. xUnit creates one fixture for the named collection and disposes it after the
 * collection's tests, closing the host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using talnerex.Empirum.Api.Service;
using talnerex.Empirum.Api.ServiceTestStubs;
using Valnonex.Empirum.Api.Service.Backup;
using Valnonex.Empirum.Api.Service.Core;
using Valnonex.Empirum.Api.Service.Inventory;
using Xunit;

namespace talnerex.Tests
{
    /// <summary>
    /// Test host of the part's fake deployment server (ServiceTestStubs) on net.tcp://localhost:&lt;free port&gt;, at the
    /// addresses ServiceRunner uses. Mono's net.tcp cannot share a port between ServiceHosts (ServiceRunner's four hosts
    /// fail there with "Address already in use"), so one host serves the four stub services through one listener.
    /// </summary>
    public class FakeServerFixture : IDisposable
    {
        /// <summary>
        /// Owned by the fixture from construction until Dispose closes it.
        /// </summary>
        private readonly ServiceHost _host;

        /// <summary>
        /// Port is the one the host listens on; the credentials are fixed values for the clients to
        /// send.
        /// </summary>
        public ServiceConnectionInfo Connection { get; private set; }

        public FakeServerFixture()
        {
            // Binding to port 0 lets the system choose a free port, which is read back and
            // released so the host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Endpoint addresses hang under this base; the "/Services" path and the service-named
            // suffixes are the addresses clients connect to.
            var baseAddress = "net.tcp://localhost:" + port + "/Services";
            // Security is off, so clients must use an unsecured net.tcp binding to match.
            var binding = new NetTcpBinding(SecurityMode.None);
            // FakeServer declares no instancing behaviour, so WCF's default per-session instancing
            // gives each client session its own FakeServer and its own four stubs.
            _host = new ServiceHost(typeof(FakeServer));
            // Every endpoint passes the base address as its listen URI, so all four share one
            // listener and WCF picks the endpoint from the address each message is sent to.
            _host.AddServiceEndpoint(typeof(IBackupService), binding, baseAddress + "/Valnonex.BackupService/BackupService", new Uri(baseAddress));
            _host.AddServiceEndpoint(typeof(ICoreService), binding, baseAddress + "/Valnonex.CoreService/CoreService", new Uri(baseAddress));
            _host.AddServiceEndpoint(typeof(IInventoryService), binding, baseAddress + "/Valnonex.InventoryService/InventoryService", new Uri(baseAddress));
            _host.AddServiceEndpoint(typeof(ISWMService), binding, baseAddress + "/Valnonex.SWMService/SWMService", new Uri(baseAddress));
            // Lifts the call, session and instance limits to 1000 so sessions opened by the tests
            // are not queued behind the default throttle.
            _host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentCalls = 1000, MaxConcurrentSessions = 1000, MaxConcurrentInstances = 1000 });
            // Opening the host builds the channel dispatchers, so the listener patch must come
            // after Open.
            _host.Open();
            KeepNoAcceptedChannels(_host);
            Connection = new ServiceConnectionInfo { Port = port, UserName = "user", Password = "secret", DomainName = "Domain" };
        }

        /// <summary>
        /// Runs once, after the last test of the collection.
        /// </summary>
        public void Dispose()
        {
            _host.Close();
        }

        /// <summary>
        /// Mono's net.tcp listener checks each new connection against the server channels it accepted before; a channel
        /// that is still closing makes that check throw, the new connection is dropped and its client waits in Open for
        /// ever. The listener here keeps no such list, so there is nothing for the check to trip on.
        /// </summary>
        private static void KeepNoAcceptedChannels(ServiceHost host)
        {
            // Each dispatcher's listener may wrap another one in a private inner_listener field;
            // the wrapped one is taken when that field exists.
            foreach (var dispatcher in host.ChannelDispatchers)
            {
                object listener = dispatcher.Listener;
                // Both fields are looked up by name, and ?. makes each step a no-op when a runtime
                // has no such field, leaving the listener untouched.
                listener = listener.GetType().GetField("inner_listener", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(listener) ?? listener;
                // The field is replaced with a collection that never stores anything, so the list
                // stays empty.
                listener.GetType().GetField("accepted_channels", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(listener, new NoAcceptedChannels());
            }
        }

        private class NoAcceptedChannels : SynchronizedCollection<IDuplexSessionChannel>
        {
            /// <summary>
            /// SynchronizedCollection routes Add through InsertItem, so this empty override drops
            /// every channel added.
            /// </summary>
            protected override void InsertItem(int index, IDuplexSessionChannel item)
            {
            }
        }
    }

    /// <summary>
    /// Test classes marked with this collection name get the one shared FakeServerFixture through
    /// their constructor, and xUnit runs them one after another.
    /// </summary>
    [CollectionDefinition("fake deployment server")]
    public class FakeServerCollection : ICollectionFixture<FakeServerFixture>
    {
    }

    /// <summary>
    /// Hands each call to the stub that ServiceRunner hosts for its contract.
    /// </summary>
    public class FakeServer : IBackupService, ICoreService, IInventoryService, ISWMService
    {
        /// <summary>
        /// One stub per contract, created with the FakeServer instance and reused for all its
        /// calls.
        /// </summary>
        private readonly BackupService _backup = new BackupService();
        private readonly CoreService _core = new CoreService();
        private readonly InventoryService _inventory = new InventoryService();
        private readonly SWMService _swm = new SWMService();

        /// <summary>
        /// Every member below passes its request unchanged to the stub for its contract and returns
        /// that stub's answer.
        /// </summary>
        public ERTemplateResponse GetEasyRecoveryTemplates(ERTemplateRequest r) => _backup.GetEasyRecoveryTemplates(r);
        public ERImageResponse GetEasyRecoveryImagesForClient(ERImageRequest r) => _backup.GetEasyRecoveryImagesForClient(r);
        public RecoverComputerResponse RecoverComputer(RecoverComputerRequest r) => _backup.RecoverComputer(r);

        public GetClientsResponse GetClients(GetClientsRequest r) => _core.GetClients(r);
        public GetClientIDResponse GetClientID(GetClientIDRequest r) => _core.GetClientID(r);
        public DeviceTypeResponse GetDeviceTypes(DeviceTypeRequest r) => _core.GetDeviceTypes(r);
        public ClientInstallResponse InstallSoftwareForClient(ClientInstallRequest r) => _core.InstallSoftwareForClient(r);
        public ClientUninstallResponse UninstallSoftwareForClient(ClientUninstallRequest r) => _core.UninstallSoftwareForClient(r);
        public UserInstallResponse InstallSoftwareForUser(UserInstallRequest r) => _core.InstallSoftwareForUser(r);
        public UserUninstallResponse UninstallSoftwareForUser(UserUninstallRequest r) => _core.UninstallSoftwareForUser(r);
        public ClientReinstallResponse ReinstallClient(ClientReinstallRequest r) => _core.ReinstallClient(r);
        /// <summary>
        /// GetClientToken returns a string rather than a response object, passed on as is.
        /// </summary>
        public string GetClientToken(TokenRequest r) => _core.GetClientToken(r);
        public GetTaskStatusResponse GetTaskStatus(GetTaskStatusRequest r) => _core.GetTaskStatus(r);
        public DeleteTaskResponse DeleteTask(DeleteTaskRequest r) => _core.DeleteTask(r);
        public GetVariableValueResponse GetVariableValue(GetVariableValueRequest r) => _core.GetVariableValue(r);

        /// <summary>
        /// Inventory calls go to the inventory stub, one method per kind of inventory data.
        /// </summary>
        public WMIComputersystemResponse GetWMIComputersystems(WMIComputersystemRequest r) => _inventory.GetWMIComputersystems(r);
        public DMIMainboardResponse GetDMIMainboards(DMIMainboardRequest r) => _inventory.GetDMIMainboards(r);
        public ComputerBasicInventoryResponse GetComputerBasicInventory(ComputerBasicInventoryRequest r) => _inventory.GetComputerBasicInventory(r);
        public InventoryInfoResponse GetInventoryForDevices(InventoryInfoRequest r) => _inventory.GetInventoryForDevices(r);
        public DiskDriveResponse GetDiskDrives(DiskDriveRequest r) => _inventory.GetDiskDrives(r);
        public CDROMDriveResponse GetCDROMDrives(CDROMDriveRequest r) => _inventory.GetCDROMDrives(r);
        public FixedDiskResponse GetFixedDisks(FixedDiskRequest r) => _inventory.GetFixedDisks(r);
        public NetworkCardResponse GetNetworkCards(NetworkCardRequest r) => _inventory.GetNetworkCards(r);
        public MemoryModuleResponse GetMemoryModules(MemoryModuleRequest r) => _inventory.GetMemoryModules(r);
        public ModemResponse GetModems(ModemRequest r) => _inventory.GetModems(r);
        public SoundDeviceResponse GetSoundDevice(SoundDeviceRequest r) => _inventory.GetSoundDevice(r);
        public VideoControllerResponse GetVideoController(VideoControllerRequest r) => _inventory.GetVideoController(r);
        public SoftwareResponse GetSoftware(SoftwareRequest r) => _inventory.GetSoftware(r);
        public SoftwareAUTResponse GetSoftwareAUTFiles(SoftwareAUTRequest r) => _inventory.GetSoftwareAUTFiles(r);
        public HardwareDMIResponse GetHardwareDMI(HardwareDMIRequest r) => _inventory.GetHardwareDMI(r);
        public HardwareWMIResponse GetHardwareWMI(HardwareWMIRequest r) => _inventory.GetHardwareWMI(r);
        public HardwareSlotResponse GetHardwareSlots(HardwareSlotRequest r) => _inventory.GetHardwareSlots(r);
        public BIOSResponse GetBIOSInformation(BIOSRequest r) => _inventory.GetBIOSInformation(r);
        public DMIProcessorResponse GetDMIProcessorInformation(DMIProcessorRequest r) => _inventory.GetDMIProcessorInformation(r);
        public WMIProcessorResponse GetWMIProcessorInformation(WMIProcessorRequest r) => _inventory.GetWMIProcessorInformation(r);
        public DMIHardwarePortResponse GetDMIHardwarePorts(DMIHardwarePortRequest r) => _inventory.GetDMIHardwarePorts(r);
        public WMIParallelPortResponse GetWMIParallelPorts(WMIParallelPortRequest r) => _inventory.GetWMIParallelPorts(r);
        public WMISerialPortResponse GetWMISerialPorts(WMISerialPortRequest r) => _inventory.GetWMISerialPorts(r);

        /// <summary>
        /// The three SWM calls go to the SWM stub.
        /// </summary>
        public SoftwarePackageResponse GetSoftwarePackages(SoftwarePackageRequest r) => _swm.GetSoftwarePackages(r);
        public SoftwareClassResponse GetSoftwareClasses(SoftwareClassRequest r) => _swm.GetSoftwareClasses(r);
        public ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest r) => _swm.ReinstallSoftware(r);
    }
}
