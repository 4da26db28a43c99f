namespace Norvirex.Common.Device
{
	/// <summary>
	/// The format of the content to print.
	/// </summary>
	public enum BrContentType
	{
		JPEG
	}
}
