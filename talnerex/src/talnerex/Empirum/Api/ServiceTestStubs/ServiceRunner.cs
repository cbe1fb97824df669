/*
 * Hosts the stub services over net.tcp for tests through one shared instance. Start opens a
 * ServiceHost for each of four stub contracts and keeps them in a list guarded by a lock. Stop,
 * also reached through Dispose, closes and forgets them so that Start can run again.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace talnerex.Empirum.Api.ServiceTestStubs
{
	public class ServiceRunner : IDisposable
	{
		public static ServiceRunner Instance = new ServiceRunner();
		/// <summary>
		/// Page count shared by the inventory stubs, whose series end once a request's LastID
		/// reaches 10.
		/// </summary>
		public const int RecordsCount = 10;

		private List<ServiceHost> services = new List<ServiceHost>();

		private ServiceRunner()
		{
		}

		public List<ServiceHost> Start(string baseAddress)
		{
			lock (services)
			{
				// A second Start without a Stop in between throws instead of opening duplicate
				// hosts.
				if (services.Count > 0)
					throw new ApplicationException("Services are already running");

				if (string.IsNullOrEmpty(baseAddress))
				{
					baseAddress = "localhost:9101";
				}

				var serviceItems = new TestServiceDescriptor[]
				{
					new TestServiceDescriptor(String.Format( "net.tcp://{0}/Services/Valnonex.BackupService/BackupService",baseAddress), typeof(talnerex.Empirum.Api.ServiceTestStubs. BackupService),typeof(Valnonex.Empirum.Api.Service.Backup.IBackupService)),
					new TestServiceDescriptor(String.Format( "net.tcp://{0}/Services/Valnonex.CoreService/CoreService",baseAddress), typeof(talnerex.Empirum.Api.ServiceTestStubs. CoreService),typeof(Valnonex.Empirum.Api.Service.Core.ICoreService)),
					new TestServiceDescriptor(String.Format( "net.tcp://{0}/Services/Valnonex.InventoryService/InventoryService",baseAddress), typeof(talnerex.Empirum.Api.ServiceTestStubs. InventoryService),typeof(Valnonex.Empirum.Api.Service.Inventory.IInventoryService)),
					new TestServiceDescriptor(String.Format( "net.tcp://{0}/Services/Valnonex.SWMService/SWMService",baseAddress), typeof(talnerex.Empirum.Api.ServiceTestStubs. SWMService),typeof(Valnonex.Empirum.Api.Service.Core.ISWMService)),
				};

				foreach (var serviceItem in serviceItems)
				{
					// If a host fails to open, the ones already added stay in the list, so Stop is
					// still needed before trying Start again.
					services.Add(StartService(serviceItem));
				}
			}

			// The caller gets the internal list itself, which Stop later clears.
			return services;
		}

		private ServiceHost StartService(TestServiceDescriptor data)
		{
			var httpAddress = new Uri(data.BaseAddress);
			var binding = new NetTcpBinding();

			var host = new ServiceHost(data.ImplementationType, httpAddress);
			
			// The endpoint sits at the same URI as the host's base address and uses a default
			// NetTcpBinding.
			var endpoint = host.AddServiceEndpoint(data.InterfaceType, binding, httpAddress);
			host.Open();

			Console.WriteLine("Service started: {0}", data.BaseAddress);

			return host;
		}

		public void Stop()
		{
			lock (services)
			{
				foreach (var service in services)
				{
					service.Close();
				}

				services.Clear();
			}
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
