namespace Norvirex
{
	/// <summary>
	/// The process-wide environment of the device SDK: the factories its classes create their connections with.
	/// </summary>
	public class Environment
	{
		public static Environment Current { get; } = new Environment();
	}
}
