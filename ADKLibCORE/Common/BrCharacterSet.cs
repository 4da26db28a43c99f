namespace Norvirex.Common
{
	/// <summary>
	/// A device's character set, by its IANA MIBenum (Printer-MIB prtLocalizationCharacterSet).
	/// </summary>
	public enum BrCharacterSet
	{
		ASCII = 3,
		ISO_8859_1 = 4,
		UTF8 = 106
	}
}
