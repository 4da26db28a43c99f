using System.Collections.Generic;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// One SNMP request (a GetRequest or a SetRequest) with its varbinds.
	/// </summary>
	public class BrSnmpRequest
	{
		public BrSnmpRequest(BrAsn1ProtocolDataUnit.Function function, int requestId, int version, string community)
		{
			Packet = new BrSnmpPacket(new BrAsn1ProtocolDataUnit(function, requestId), version, community);
		}

		internal BrSnmpPacket Packet { get; private set; }

		/// <summary>Adds an object with a NULL value (GET).</summary>
		public void AddVarbind(BrMIB mib)
		{
			AddVarbind(mib, BrAsn1EncodedValue.Null);
		}

		public void AddVarbind(BrMIB mib, BrAsn1Node value)
		{
			Packet.Pdu.Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, value));
		}
	}
}
