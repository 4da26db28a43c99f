using System.Collections.Generic;
using System.Formats.Asn1;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// An SNMP v1 PDU: [function] { request-id, error-status, error-index, varbinds }.
	/// </summary>
	public class BrAsn1ProtocolDataUnit
	{
		/// <summary>The PDU kinds, by their context tag number.</summary>
		public enum Function
		{
			GetRequest = 0,
			GetNextRequest = 1,
			GetResponse = 2,
			SetRequest = 3
		}

		internal BrAsn1ProtocolDataUnit(Function kind, int requestId)
		{
			Kind = kind;
			RequestId = requestId;
			Varbinds = new List<KeyValuePair<BrMIB, BrAsn1Node>>();
		}

		internal Function Kind { get; private set; }
		internal int RequestId { get; private set; }
		internal int ErrorStatus { get; private set; }
		internal int ErrorIndex { get; private set; }
		internal List<KeyValuePair<BrMIB, BrAsn1Node>> Varbinds { get; private set; }

		internal void Encode(AsnWriter writer)
		{
			using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, (int)Kind, true)))
			{
				writer.WriteInteger(RequestId);
				writer.WriteInteger(ErrorStatus);
				writer.WriteInteger(ErrorIndex);
				using (writer.PushSequence())
				{
					foreach (KeyValuePair<BrMIB, BrAsn1Node> varbind in Varbinds)
					{
						using (writer.PushSequence())
						{
							writer.WriteObjectIdentifier(varbind.Key.Original);
							varbind.Value.Encode(writer);
						}
					}
				}
			}
		}

		internal static BrAsn1ProtocolDataUnit Decode(AsnReader reader)
		{
			Asn1Tag tag = reader.PeekTag();
			if (tag.TagClass != TagClass.ContextSpecific)
			{
				throw new AsnContentException();
			}
			AsnReader pdu = reader.ReadSequence(tag);
			BrAsn1ProtocolDataUnit result = new BrAsn1ProtocolDataUnit((Function)tag.TagValue, ReadInt(pdu));
			result.ErrorStatus = ReadInt(pdu);
			result.ErrorIndex = ReadInt(pdu);
			AsnReader varbinds = pdu.ReadSequence();
			while (varbinds.HasData)
			{
				AsnReader varbind = varbinds.ReadSequence();
				BrMIB mib = new BrMIB(varbind.ReadObjectIdentifier());
				result.Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, BrAsn1Node.Decode(varbind)));
				varbind.ThrowIfNotEmpty();
			}
			pdu.ThrowIfNotEmpty();
			return result;
		}

		internal static int ReadInt(AsnReader reader)
		{
			int value;
			if (!reader.TryReadInt32(out value))
			{
				throw new AsnContentException();
			}
			return value;
		}
	}
}
