namespace Norvirex.Common.Device
{
	/// <summary>
	/// A paper input tray, as Printer-MIB prtInputName names it.
	/// </summary>
	public enum BrPaperFeedingTray
	{
		AutoTray,
		MPTray,
		Tray1,
		Tray2,
		Tray3,
		Tray4,
		Tray5
	}

	public static class BrPaperFeedingTrayExtension
	{
		/// <summary>The tray's prtInputName.</summary>
		public static string MibName(this BrPaperFeedingTray tray)
		{
			switch (tray)
			{
				case BrPaperFeedingTray.AutoTray:
					return "Auto";
				case BrPaperFeedingTray.MPTray:
					return "MP Tray";
				default:
					return "Tray " + (tray - BrPaperFeedingTray.Tray1 + 1);
			}
		}
	}
}
