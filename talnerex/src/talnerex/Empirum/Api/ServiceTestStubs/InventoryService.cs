/*
 * Answers every inventory query with fake data, so the inventory proxy and its callers can run
 * without a real server. Each method pages through ServiceRunner.RecordsCount (10) records one at
 * a time: it reads the request's LastID and, unless that equals 10, returns LastID + 1,
 * FetchedRows 1 and a one-item array. When LastID equals 10 it returns FetchedRows 0 with LastID
 * left unset and, except in GetInventoryForDevices, no array. Items are either built by hand or
 * filled by ServiceTestStubUtils.FillPropertiesWithDefaultValues. No state is kept between calls,
 * so the cursor lives entirely in the request.
 */
namespace talnerex.Empirum.Api.ServiceTestStubs
{
	using Valnonex.Empirum.Api.Service.Inventory;
	using System;

	/// <summary>
	/// Has no fields, so every reply depends only on the request passed in.
	/// </summary>
	public class InventoryService : IInventoryService
	{
		public WMIComputersystemResponse GetWMIComputersystems(WMIComputersystemRequest Request)
		{
			var resp = new WMIComputersystemResponse();

			// Equality, not a range test, ends the paging: starting from LastID 0 the calls return
			// LastIDs 1 through 10, and the eleventh call, sent with LastID 10, gets FetchedRows
			// 0. A starting LastID above 10 never matches and keeps getting rows. A null request
			// throws NullReferenceException here.
			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				// The empty reply leaves LastID and WMIComputersystems at whatever the response
				// constructor sets.
				return resp;
			}

			// The next cursor comes from the request alone; LastID 3 in gives LastID 4 out.
			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new WMIComputersystem();
			// Fixed values: every page describes the same client 1 with the same maker and model.
			item.ClientID = 1;
			item.Manufacturer = "Some";
			item.Model = "One";

			resp.WMIComputersystems = new WMIComputersystem[] { item };

			return resp;
		}

		public DMIMainboardResponse GetDMIMainboards(DMIMainboardRequest Request)
		{
			var resp = new DMIMainboardResponse();
			// Same end test as above, so the mainboard series also stops after ten pages.
			if(Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new DMIMainboard();
			// Hand-set fields, with ClientID 1 on every page.
			item.ClientID = 1;
			item.Manufacturer = "Some";
			item.SerialNumber = "123";
			item.Version = "456";
			item.Product = "Product";

			resp.DMIMainboards = new DMIMainboard[] { item };

			return resp;
		}

		public ComputerBasicInventoryResponse GetComputerBasicInventory(ComputerBasicInventoryRequest Request)
		{
			var resp = new ComputerBasicInventoryResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new ComputerBasicInventory();
			// Unlike the other methods, the client ID follows the cursor, so the ten pages
			// describe clients 1 to 10 instead of one client repeated.
			item.ClientID = resp.LastID;
			item.Domain = "Domain";
			item.IPAddress = "10.1.1.1";
			item.DNSName = "abc";
			item.IsDomain = false;
			// Taken at call time, so each page carries a different scan timestamp.
			item.LastScanDate = DateTime.Now;
			item.MACAddress = "12345678890";
			item.Memory = 1;
			item.Name = "Name";
			item.OSLogin = "OSLogin";
			item.OperatingSystemInfo = "OperatingSystemInfo";
			item.VMHostName = "VMHostName";
			item.VMType = "VMType";

			resp.InventoryInfos = new ComputerBasicInventory[] { item };

			return resp;
		}

		public InventoryInfoResponse GetInventoryForDevices(InventoryInfoRequest Request)
		{
			var resp = new InventoryInfoResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				// The only method here that returns an empty array instead of leaving
				// InventoryInfos unset when the series ends.
				resp.InventoryInfos = new InventoryForDevices[0];
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new InventoryForDevices();

			// Reflection fills every public property: strings get their own property name, ints 1,
			// bools false, and so on.
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);

			resp.InventoryInfos = new InventoryForDevices[] { item };

			return resp;
		}

		public DiskDriveResponse GetDiskDrives(DiskDriveRequest Request)
		{
			var resp = new DiskDriveResponse();

			// Disk drives page exactly like the computer-system query; the rest of this file
			// repeats the pattern with a different item type and array property.
			if(Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new DiskDrive();
			// Each page gets a freshly filled object, so int properties read 1 on every page while
			// Guid properties differ from page to page.
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.DiskDrives = new DiskDrive[] { item };

			return resp;
		}

		public CDROMDriveResponse GetCDROMDrives(CDROMDriveRequest Request)
		{
			var resp = new CDROMDriveResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new CDROMDrive();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.CDROMDrives = new CDROMDrive[] { item };

			return resp;
		}

		public FixedDiskResponse GetFixedDisks(FixedDiskRequest Request)
		{
			var resp = new FixedDiskResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new FixedDisk();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.FixedDisks = new FixedDisk[] { item };

			return resp;
		}

		public NetworkCardResponse GetNetworkCards(NetworkCardRequest Request)
		{
			var resp = new NetworkCardResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new NetworkCard();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.NetworkCards = new NetworkCard[] { item };

			return resp;
		}

		public MemoryModuleResponse GetMemoryModules(MemoryModuleRequest Request)
		{
			var resp = new MemoryModuleResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new MemoryModule();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.MemoryModules = new MemoryModule[] { item };

			return resp;
		}

		public ModemResponse GetModems(ModemRequest Request)
		{
			var resp = new ModemResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new Modem();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.Modems = new Modem[] { item };

			return resp;
		}

		/// <summary>
		/// The method name is singular, but the reply's SoundDevices array holds the one item just
		/// as the other methods do.
		/// </summary>
		public SoundDeviceResponse GetSoundDevice(SoundDeviceRequest Request)
		{
			var resp = new SoundDeviceResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new SoundDevice();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.SoundDevices = new SoundDevice[] { item };

			return resp;
		}

		public VideoControllerResponse GetVideoController(VideoControllerRequest Request)
		{
			var resp = new VideoControllerResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new VideoController();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.VideoControllers = new VideoController[] { item };

			return resp;
		}

		public SoftwareResponse GetSoftware(SoftwareRequest Request)
		{
			var resp = new SoftwareResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new Software();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.Softwares = new Software[] { item };

			return resp;
		}

		public SoftwareAUTResponse GetSoftwareAUTFiles(SoftwareAUTRequest Request)
		{
			var resp = new SoftwareAUTResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new SoftwareAUT();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.SoftwareAUTs = new SoftwareAUT[] { item };

			return resp;
		}

		public HardwareDMIResponse GetHardwareDMI(HardwareDMIRequest Request)
		{
			var resp = new HardwareDMIResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new HardwareDMI();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			// The DMI and WMI hardware replies both use a Hardwares array, each with its own
			// element type.
			resp.Hardwares = new HardwareDMI[] { item };

			return resp;
		}

		public HardwareWMIResponse GetHardwareWMI(HardwareWMIRequest Request)
		{
			var resp = new HardwareWMIResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new HardwareWMI();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.Hardwares = new HardwareWMI[] { item };

			return resp;
		}

		public HardwareSlotResponse GetHardwareSlots(HardwareSlotRequest Request)
		{
			var resp = new HardwareSlotResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new HardwareSlot();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			// The slot item goes into the Slots array.
			resp.Slots = new HardwareSlot[] { item };

			return resp;
		}

		public BIOSResponse GetBIOSInformation(BIOSRequest Request)
		{
			var resp = new BIOSResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new BIOS();
			// Filled by hand, with ClientID 1 and both support flags false.
			item.ClientID = 1;
			item.BIOSManufacturer = "BIOSManufacturer";
			// The release date is the current time as text in the current culture's format, so the
			// string depends on machine settings.
			item.BIOSReleaseDate = DateTime.Now.ToString();
			item.Version = "1";
			item.BIOSACPISupport = false;
			item.BIOSAPMSupport = false;

			resp.BIOSInfos = new BIOS[] { item };

			return resp;
		}

		public DMIProcessorResponse GetDMIProcessorInformation(DMIProcessorRequest Request)
		{
			var resp = new DMIProcessorResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new DMIProcessor();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			// Processors holds the DMI variant here; the WMI method below uses the same property
			// name with WMIProcessor items.
			resp.Processors = new DMIProcessor[] { item };

			return resp;
		}

		public WMIProcessorResponse GetWMIProcessorInformation(WMIProcessorRequest Request)
		{
			var resp = new WMIProcessorResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new WMIProcessor();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.Processors = new WMIProcessor[] { item };

			return resp;
		}

		public DMIHardwarePortResponse GetDMIHardwarePorts(DMIHardwarePortRequest Request)
		{
			var resp = new DMIHardwarePortResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new DMIHardwarePort();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			// Ports carries DMI ports here, and parallel and serial ports in the two methods that
			// follow.
			resp.Ports = new DMIHardwarePort[] { item };

			return resp;
		}

		public WMIParallelPortResponse GetWMIParallelPorts(WMIParallelPortRequest Request)
		{
			var resp = new WMIParallelPortResponse();

			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new WMIParallelPort();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.Ports = new WMIParallelPort[] { item };

			return resp;
		}

		public WMISerialPortResponse GetWMISerialPorts(WMISerialPortRequest Request)
		{
			var resp = new WMISerialPortResponse();
			// Last of the paged methods; after ten pages the serial port series ends with
			// FetchedRows 0.
			if (Request.LastID == ServiceRunner.RecordsCount)
			{
				resp.FetchedRows = 0;
				return resp;
			}

			resp.LastID = Request.LastID + 1;
			resp.FetchedRows = 1;
			var item = new WMISerialPort();
			ServiceTestStubUtils.FillPropertiesWithDefaultValues(item);
			resp.Ports = new WMISerialPort[] { item };

			return resp;
		}
	}
}
