namespace Norvirex.Common.Device
{
	/// <summary>
	/// The pages printed on one sheet (N in 1).
	/// </summary>
	public enum BrPrintLayout
	{
		L_1in1
	}
}
