using System.Collections.Generic;
using Norvirex.Common.Device;

namespace Norvirex.Connection.Network
{
	/// <summary>
	/// A device found on the network.
	/// </summary>
	public class BrNetworkDeviceInfo
	{
		public string IPAddress { get; set; }
		public string ModelName { get; set; }
		public string SerialNumber { get; set; }
		public string MACAddress { get; set; }
		public string VendorName { get; set; }
		public string NodeName { get; set; }
		public string Location { get; set; }
		public BrPrinterModelType PrinterType { get; set; }
		public bool PrintSupport { get; set; }
		public bool ScanSupport { get; set; }
		public bool FaxSupport { get; set; }
		public bool DataControlSupport { get; set; }
		public bool QueryControlSupport { get; set; }
		public List<string> AllNICMacAddresses { get; set; }
	}
}
