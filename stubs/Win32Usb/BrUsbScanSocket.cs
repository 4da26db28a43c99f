// Stand-in (not product code) for the SDK's USB scanner channel: opens when BrUsb's list holds the device
// with ScanSupport (the stand-in printer has no scan channel, so nothing is held open).
namespace Norvirex.Platform.Win32
{
	public class BrUsbScanSocket
	{
		public bool Connect(int vendorID, int productID, string serial)
		{
			var device = BrUsb.Find(vendorID, productID, serial);
			return device != null && device.ScanSupport;
		}

		public void Close()
		{
		}
	}
}
