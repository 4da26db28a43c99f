namespace Norvirex.Common.Device
{
	/// <summary>
	/// A paper output tray, as Printer-MIB prtOutputName names it.
	/// </summary>
	public enum BrPaperEjectionTray
	{
		Auto,
		Tray1,
		Mailbox1,
		Mailbox2,
		Mailbox3,
		Mailbox4,
		Mailbox5
	}

	public static class BrPaperEjectionTrayExtension
	{
		/// <summary>The tray's prtOutputName.</summary>
		public static string MibName(this BrPaperEjectionTray tray)
		{
			switch (tray)
			{
				case BrPaperEjectionTray.Auto:
					return "Auto";
				case BrPaperEjectionTray.Tray1:
					return "Tray 1";
				default:
					return "Mailbox " + (tray - BrPaperEjectionTray.Mailbox1 + 1);
			}
		}
	}
}
