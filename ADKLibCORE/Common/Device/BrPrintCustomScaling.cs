namespace Norvirex.Common.Device
{
	/// <summary>
	/// The scaling rates of a print job and where the scaled image is placed.
	/// </summary>
	public class BrPrintCustomScaling
	{
		public BrPrintCustomScaling()
			: this(1.0f, 1.0f, BrHorizontalAlignment.Center, BrVerticalAlignment.Center)
		{
		}

		public BrPrintCustomScaling(float scaleX, float scaleY, BrHorizontalAlignment hAlignment, BrVerticalAlignment vAlignment)
		{
			this.ScaleX = scaleX;
			this.ScaleY = scaleY;
			this.HAlignment = hAlignment;
			this.VAlignment = vAlignment;
		}

		public float ScaleX { get; }

		public float ScaleY { get; }

		public BrHorizontalAlignment HAlignment { get; }

		public BrVerticalAlignment VAlignment { get; }
	}

	public enum BrHorizontalAlignment
	{
		Center
	}

	public enum BrVerticalAlignment
	{
		Center
	}
}
