namespace Norvirex.Common.Device
{
	/// <summary>
	/// A resolution in dpi.
	/// </summary>
	public class BrResolution
	{
		public BrResolution(int width, int height)
		{
			this.Width = width;
			this.Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}
}
