namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// The LPR client of a printer on the network: its LPD port, tcp 515 of its host.
	/// </summary>
	public class BrLprNetworkClient : BrLprClient
	{
		public BrLprNetworkClient(string host, BrLprCommand command)
			: base(command)
		{
			mHostName = host;
			mPort = LPD_PORT;
		}

		private const int LPD_PORT = 515;
	}
}
