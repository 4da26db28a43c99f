using System.Collections.Generic;
using System.Formats.Asn1;
using System.Text;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// An SNMP v1 message: SEQUENCE { version, community, PDU }, encoded or decoded (BER).
	/// </summary>
	public class BrSnmpPacket
	{
		private readonly int _version;
		private readonly string _community;
		private readonly BrAsn1ProtocolDataUnit _pdu;
		private readonly bool _decoded;

		/// <summary>A GetRequest of the objects (NULL values).</summary>
		public BrSnmpPacket(int requestId, List<BrMIB> mibs, int version, string community)
			: this(new BrAsn1ProtocolDataUnit(BrAsn1ProtocolDataUnit.Function.GetRequest, requestId), version, community)
		{
			foreach (BrMIB mib in mibs)
			{
				_pdu.Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, BrAsn1EncodedValue.Null));
			}
		}

		internal BrSnmpPacket(BrAsn1ProtocolDataUnit pdu, int version, string community)
		{
			_pdu = pdu;
			_version = version;
			_community = community ?? "";
		}

		/// <summary>Decodes a received message.</summary>
		public BrSnmpPacket(byte[] data)
		{
			try
			{
				AsnReader reader = new AsnReader(data, AsnEncodingRules.BER);
				AsnReader message = reader.ReadSequence();
				_version = BrAsn1ProtocolDataUnit.ReadInt(message);
				_community = Encoding.UTF8.GetString(message.ReadOctetString());
				_pdu = BrAsn1ProtocolDataUnit.Decode(message);
				message.ThrowIfNotEmpty();
				reader.ThrowIfNotEmpty();
				_decoded = true;
			}
			catch (AsnContentException)
			{
			}
		}

		internal int RequestId
		{
			get { return _pdu.RequestId; }
		}

		internal BrAsn1ProtocolDataUnit Pdu
		{
			get { return _pdu; }
		}

		public byte[] ReadPacket()
		{
			AsnWriter writer = new AsnWriter(AsnEncodingRules.BER);
			using (writer.PushSequence())
			{
				writer.WriteInteger(_version);
				writer.WriteOctetString(Encoding.UTF8.GetBytes(_community));
				_pdu.Encode(writer);
			}
			return writer.Encode();
		}

		/// <summary>A whole SNMP v1 GetResponse.</summary>
		public bool IsValidPacket()
		{
			return _decoded && (_version == 0 || _version == 1) && _pdu.Kind == BrAsn1ProtocolDataUnit.Function.GetResponse;
		}

		/// <summary>The error-status (0 noError, 2 noSuchName, ...).</summary>
		public int GetError()
		{
			return _pdu.ErrorStatus;
		}

		public IEnumerable<KeyValuePair<BrMIB, BrAsn1Node>> GetResults()
		{
			return _pdu.Varbinds;
		}
	}
}
