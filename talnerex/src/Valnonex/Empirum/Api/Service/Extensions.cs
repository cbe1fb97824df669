/*
 * Declares the contracts for client-side wrappers over the SOAP services, plus the row shapes and
 * status enums they return. IServiceWrapperBase holds the members every wrapper shares: Open,
 * Close, credentials, client ID lookup and computer variable lookup. IServiceWrapperSequence adds
 * a write-only MaxRows. The inventory, backup and SWM wrappers build on that sequence interface,
 * while the core wrapper builds on the base alone. Most list methods take an int currentRow and
 * return an IList of one of the small property-only interfaces below.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Valnonex.Empirum.Api.Service
{
    #region Inventory    
    /// <summary>
    /// Inherits IServiceWrapperBase both directly and through IServiceWrapperSequence; C# merges
    /// the two, so an implementer writes each base member once and also has to supply the MaxRows
    /// setter.
    /// </summary>
    public interface IServiceWrapperInventory : IServiceWrapperSequence, IServiceWrapperBase
    {
        /// <summary>
        /// This is the only member here with no currentRow argument. It is separate from the base
        /// Close, so calling one does not stand in for the other.
        /// </summary>
        void CloseGetClientInfo();

        /// <summary>
        /// Each Get method below takes only the int row value and returns an IList of one row
        /// interface; how that value and MaxRows select the rows is left to the implementation.
        /// </summary>
        IList<IClientInfo> GetClientInfo(int currentRow);
        IList<IInventoryForDevices> GetInventoryForDevices(int currentRow);
        IList<IComputerBasicInventory> GetComputerBasicInventory(int currentRow);
        IList<IBIOS> GetBIOSInformation(int currentRow);
        IList<ICDROMDrive> GetCDROMDriveInformation(int currentRow);
        IList<IDiskDrive> GetDiskDriveInformation(int currentRow);
        IList<IDMIHardwarePort> GetDMIHardwarePortInformation(int currentRow);
        IList<IDMIProcessor> GetDMIProcessorInformation(int currentRow);
        IList<IDMIMainboard> GetDMIMainboardInformation(int currentRow);
        IList<IFixedDisk> GetFixedDiskInformation(int currentRow);
        IList<IHardwareDMI> GetHardwareDMIInformation(int currentRow);
        IList<IHardwareSlot> GetHardwareSlotInformation(int currentRow);
        IList<IHardwareWMI> GetHardwareWMIInformation(int currentRow);
        IList<IMemoryModule> GetMemoryModuleInformation(int currentRow);
        IList<IModem> GetModemInformation(int currentRow);
        IList<INetworkCard> GetNetworkCardInformation(int currentRow);
        IList<ISoftware> GetSoftwareInformation(int currentRow);
        IList<ISoftwareAUT> GetSoftwareAUTInformation(int currentRow);
        IList<ISoundDevice> GetSoundDeviceInformation(int currentRow);
        IList<IVideoController> GetVideoControllerInformation(int currentRow);
        IList<IWMIParallelPort> GetWMIParallelPortInformation(int currentRow);
        IList<IWMIComputersystem> GetWMIComputersystem(int currentRow);
        IList<IWMIProcessor> GetWMIProcessorInformation(int currentRow);
        IList<IWMISerialPort> GetWMISerialPortInformation(int currentRow);
    }

    #region interface

    /// <summary>
    /// DiskSize is an int, so it can hold at most 2,147,483,647 in whatever unit the implementation
    /// fills in.
    /// </summary>
    public interface IDiskDrive
    {
        #region properties
        int ClientID { get; set; }
        string DeviceID { get; set; }
        int DiskSize { get; set; }
        string Manufacturer { get; set; }
        string Model { get; set; }
        string SerialNumber { get; set; }
        #endregion
    }

    /// <summary>
    /// DriveType is an int, while DiskType is a string. FreeSpace and TotalSpace share the int
    /// range limit noted for DiskSize.
    /// </summary>
    public interface IFixedDisk
    {
        #region properties
        int ClientID { get; set; }
        string DiskType { get; set; }
        int DriveType { get; set; }
        int FreeSpace { get; set; }
        string Label { get; set; }
        int TotalSpace { get; set; }
        string Volume { get; set; }
        #endregion
    }

    public interface IHardwareDMI
    {
        #region properties
        int ClientID { get; set; }
        string Manufacturer { get; set; }
        string Product { get; set; }
        string SerialNumber { get; set; }
        string Version { get; set; }
        #endregion
    }

    public interface IHardwareSlot
    {
        #region properties
        int ClientID { get; set; }
        string CurrentUsage { get; set; }
        string DataBusWidth { get; set; }
        string SlotID { get; set; }
        string SlotLength { get; set; }
        string Type { get; set; }
        #endregion
    }

    /// <summary>
    /// Like most row interfaces here, this one carries an int ClientID that ties each row to a
    /// client, the same kind of value that GetClientID returns.
    /// </summary>
    public interface IHardwareWMI
    {
        #region properties
        string BiosVersion { get; set; }
        string Caption { get; set; }
        int ClientID { get; set; }
        string Manufacturer { get; set; }
        string SerialNumber { get; set; }
        string Version { get; set; }
        #endregion
    }

    /// <summary>
    /// This is the one inventory row type without a ClientID. It is keyed by an int DeviceID plus a
    /// string InventoryID, and it carries three DateTime stamps.
    /// </summary>
    public interface IInventoryForDevices
    {
        #region properties


        DateTime CreationTime { get; set; }
        int DeviceID { get; set; }
        int DeviceType { get; set; }
        string Domain { get; set; }
        string IPAddress { get; set; }
        DateTime InventoryDate { get; set; }
        string InventoryID { get; set; }
        DateTime LastModTime { get; set; }
        string MACAddress { get; set; }
        string Model { get; set; }
        string Name { get; set; }
        string Vendor { get; set; }
        #endregion
    }

    public interface IMemoryModule
    {
        #region properties
        int ClientID { get; set; }
        string CurrentMemoryType { get; set; }
        string InstalledSize { get; set; }
        string SocketDesignations { get; set; }
        #endregion
    }

    public interface IModem
    {
        #region properties
        string AttachedTo { get; set; }
        string Caption { get; set; }
        int ClientID { get; set; }
        string ProviderName { get; set; }
        #endregion
    }

    public interface INetworkCard
    {
        #region properties
        int ClientID { get; set; }
        string DHCPIPAddress { get; set; }
        string DHCPSubnetMask { get; set; }
        string DNSServer { get; set; }
        string DefaultGateway { get; set; }
        string Description { get; set; }
        bool EnableDHCP { get; set; }
        string IPAddress { get; set; }
        string MACAddress { get; set; }
        string Subnetmask { get; set; }
        #endregion
    }

    public interface ISoftware
    {
        #region properties
        int ClientID { get; set; }
        string Developer { get; set; }
        DateTime LastModTime { get; set; }
        string ProductName { get; set; }
        string ProductNameShort { get; set; }
        string Revision { get; set; }
        string SwType { get; set; }
        string Version { get; set; }
        #endregion
    }

    /// <summary>
    /// ActiveTime and RunTime are long, while FileSize stays int, so only the two time values get
    /// the wider range.
    /// </summary>
    public interface ISoftwareAUT
    {
        #region properties
        long ActiveTime { get; set; }
        int ClientID { get; set; }
        string FileName { get; set; }
        int FileSize { get; set; }
        string FileVersion { get; set; }
        DateTime LastModTime { get; set; }
        long RunTime { get; set; }
        DateTime StartTime { get; set; }
        string Virtualapp { get; set; }
        #endregion
    }

    public interface ISoundDevice
    {
        #region properties
        string Caption { get; set; }
        int ClientID { get; set; }
        string Manufacturer { get; set; }
        #endregion
    }

    /// <summary>
    /// AdapterRAM is a long, so values above the int limit fit here, unlike the disk sizes above.
    /// </summary>
    public interface IVideoController
    {
        #region properties
        string AdapterCompatibility { get; set; }
        long AdapterRAM { get; set; }
        int ClientID { get; set; }
        int CurrentRefreshRate { get; set; }
        string Name { get; set; }
        string VideoModeDescription { get; set; }
        #endregion
    }

    public interface IWMIComputersystem
    {
        #region properties
        int ClientID { get; set; }
        string Manufacturer { get; set; }
        string Model { get; set; }
        #endregion
    }

    public interface IWMIParallelPort
    {
        #region properties
        string Caption { get; set; }
        int ClientID { get; set; }
        string Manufacturer { get; set; }
        #endregion
    }

    /// <summary>
    /// NumberOfCores and NumberOfLogicalProcessors are kept as separate ints, so a row can show,
    /// for example, 4 cores with 8 logical processors.
    /// </summary>
    public interface IWMIProcessor
    {
        #region properties
        int ClientID { get; set; }
        int MaxClockSpeed { get; set; }
        string Name { get; set; }
        int ProcessorType { get; set; }
        string Version { get; set; }
        int NumberOfCores { get; set; }
        int NumberOfLogicalProcessors { get; set; }
        #endregion
    }

    public interface IWMISerialPort
    {
        #region properties
        int BaudRate { get; set; }
        string Caption { get; set; }
        int ClientID { get; set; }
        string DeviceID { get; set; }
        #endregion
    }

    #endregion
    #endregion

    #region Backup
    /// <summary>
    /// Only GetERTemplates is row-based here. The other two members address a single client by
    /// clientId.
    /// </summary>
    public interface IServiceWrapperBackup : IServiceWrapperSequence
    {
        /// <summary>
        /// Returns ERTemplateStore items rather than the IERTemplate interface declared below.
        /// </summary>
        IList<ERTemplateStore> GetERTemplates(int currentRow);
        /// <summary>
        /// Returns the ERImage array type from the Backup service namespace directly, instead of an
        /// interface from this file.
        /// </summary>
        Valnonex.Empirum.Api.Service.Backup.ERImage[] GetComputerBackupImages(int clientId);
        /// <summary>
        /// The password goes through as a plain string alongside the client and image IDs, and the
        /// method returns nothing.
        /// </summary>
        void RecoverComputer(int clientId, int imageId, string password);
    }

    #region interface 
    /// <summary>
    /// Partition is a string array, so one template can list several partitions or none.
    /// </summary>
    public interface IERTemplate
    {
        #region properties
        string Description { get; set; }
        string Name { get; set; }
        string[] Partition { get; set; }
        int TemplateID { get; set; }
        #endregion
    }
    #endregion
    #endregion

    #region Core
    /// <summary>
    /// Derives only from IServiceWrapperBase, so core wrappers have no MaxRows and none of their
    /// members take a row argument.
    /// </summary>
    public interface IServiceWrapperCore : IServiceWrapperBase
    {
        /// <summary>
        /// Install and uninstall take the same four arguments and return a string. GetTaskStatus
        /// and DeleteTask take a string taskId.
        /// </summary>
        string InstallSoftwareForClient(int clientId, string softwareId, string softwareClassId,  int templateId);
        void ReinstallClient(int clientId);
        string UninstallSoftwareForClient(int clientId, string softwareId, string softwareClassId, int templateId);
        ServiceTaskStatus GetTaskStatus(string taskId);
        ResponseStatusCode DeleteTask(string taskId);
    }

    public interface IServiceWrapperSWM : IServiceWrapperSequence
    {
        /// <summary>
        /// These item types come from the talnerex namespace, not from Valnonex.Empirum.Api.Service.
        /// </summary>
        IList<talnerex.Empirum.Api.Service.ISoftwarePackage> GetSoftwarePackage(int currentRow);
        /// <summary>
        /// Returns ISoftwareClass items even though the method name says bundle; the SOAP contract
        /// names the matching call GetSoftwareClasses.
        /// </summary>
        IList<talnerex.Empirum.Api.Service.ISoftwareClass> GetSoftwareBundle(int currentRow);
        /// <summary>
        /// Returns a string, whereas ReinstallClient on the core wrapper returns void.
        /// </summary>
        string ReinstallSoftware(int clientId, string softwareId);
    }
    #endregion

    #region outside Core

    public interface IServiceWrapperSequence : IServiceWrapperBase
    {
        /// <summary>
        /// The property is set-only, so callers can assign the row limit but cannot read it back
        /// through these interfaces.
        /// </summary>
        int MaxRows { set; }
    }

    public interface IServiceWrapperBase
    {
        void Open();
        void Close();
        void SetClientCredentials(System.ServiceModel.Description.ClientCredentials credentials);
        int GetClientID(string domain, string name);
        /// <summary>
        /// Returns a string array, so one variable name can yield several values for a client, or
        /// an empty array.
        /// </summary>
        string[] GetComputerVariableValue(int clientId, string variableName);
    }
    #endregion

    /// <summary>
    /// Members take implicit values: Success is 0, BadRequest is 1 and ServerError is 2.
    /// </summary>
    public enum ResponseStatusCode
    {
        Success,
        BadRequest,
        ServerError
    }
    /// <summary>
    /// Shares its name with the TaskStatus data contract in the Core namespace and uses the same
    /// values 0 to 4. Code in Valnonex.Empirum.Api.Service resolves the plain name to this enum,
    /// while code in the Core namespace resolves it to its own.
    /// </summary>
    public enum TaskStatus
    {
        Unknown,
        Running,
        Finished,
        Failed,
        Cancelled,
        /// <summary>
        /// NotTaskFound gets the implicit value 5. The Core TaskStatus has no member with that
        /// value.
        /// </summary>
        NotTaskFound
    }
}
