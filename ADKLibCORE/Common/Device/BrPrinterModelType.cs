namespace Norvirex.Common.Device
{
	/// <summary>
	/// The print engine, as Printer-MIB prtMarkerMarkTech gives it (2 = unknown: no print engine).
	/// </summary>
	public enum BrPrinterModelType
	{
		UNDEFINED = 0,
		UNKNOWN = 2
	}
}
