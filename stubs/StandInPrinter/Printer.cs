// Stand-in printer (not product code): stands in for a real printer / MFP on the network, so the
// project's device code can run without one. One Printer serves one device description on its own
// loopback address (127.0.0.x) with the services below, each in its own file.
using System;
using System.Collections.Generic;

namespace StandInPrinter
{
	public sealed class Printer : IDisposable
	{
		private readonly List<IDisposable> services = new List<IDisposable>();

		public DeviceDescription Device { get; }

		public string Address => this.Device.Address;

		/// <summary>The device's OID table (SNMP, PJL DMINFO).</summary>
		public OidTable Oids { get; }

		public SnmpAgent Snmp { get; private set; }

		private Printer(DeviceDescription device)
		{
			this.Device = device;
			this.Oids = new OidTable(device);
		}

		/// <summary>Starts every service of the device on its address.</summary>
		public static Printer Start(DeviceDescription device)
		{
			var printer = new Printer(device);
			try
			{
				// services.Add(new ...(printer)) lines, one per service
				printer.services.Add(new PhoenixHttpService(printer));
				printer.services.Add(printer.Snmp = new SnmpAgent(printer));
				printer.services.Add(new RawPrintPortService(printer));
				printer.services.Add(new LpdService(printer));
			}
			catch
			{
				printer.Dispose();
				throw;
			}
			return printer;
		}

		public void Dispose()
		{
			foreach (var service in this.services)
			{
				service.Dispose();
			}
			this.services.Clear();
		}
	}
}
