// Stand-in printer (not product code): stands in for the printer's SNMP v1 agent on udp 161 of the
// device's own address. GET and SET on the device's OID table, with the description's get/set communities
// (a request with another community is dropped). Written on System.Formats.Asn1, apart from the project's
// own SNMP code, so that a bug shared by both cannot hide itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace StandInPrinter
{
	public sealed class SnmpAgent : IDisposable
	{
		public const int NoError = 0;
		public const int NoSuchName = 2;
		public const int BadValue = 3;

		private static readonly Asn1Tag GetRequest = new Asn1Tag(TagClass.ContextSpecific, 0, true);
		private static readonly Asn1Tag GetResponse = new Asn1Tag(TagClass.ContextSpecific, 2, true);
		private static readonly Asn1Tag SetRequest = new Asn1Tag(TagClass.ContextSpecific, 3, true);

		private readonly Printer printer;
		private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		private volatile bool stopped;

		/// <summary>Every request received, as "get|set|other community oid,oid,...", answered or not.</summary>
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		public SnmpAgent(Printer printer)
		{
			this.printer = printer;
			this.socket.Bind(new IPEndPoint(IPAddress.Parse(printer.Address), 161));
			new Thread(this.Serve) { IsBackground = true, Name = "SNMP " + printer.Address }.Start();
		}

		private void Serve()
		{
			byte[] buffer = new byte[65536];
			while (!this.stopped)
			{
				try
				{
					EndPoint client = new IPEndPoint(IPAddress.Any, 0);
					int length = this.socket.ReceiveFrom(buffer, ref client);
					byte[] reply = this.Answer(buffer.AsSpan(0, length).ToArray());
					if (reply != null)
					{
						this.socket.SendTo(reply, client);
					}
				}
				catch (Exception)
				{
					// a datagram that is not an SNMP message is dropped; after Dispose the loop ends
				}
			}
		}

		/// <summary>The GetResponse to an SNMP v1 GetRequest or SetRequest, or null to drop it.</summary>
		private byte[] Answer(byte[] request)
		{
			AsnReader message = new AsnReader(request, AsnEncodingRules.BER).ReadSequence();
			BigInteger version = message.ReadInteger();
			byte[] community = message.ReadOctetString();
			Asn1Tag tag = message.PeekTag();
			AsnReader pdu = message.ReadSequence(tag);
			BigInteger requestId = pdu.ReadInteger();
			pdu.ReadInteger();
			pdu.ReadInteger();
			var varbinds = new List<(string Oid, byte[] Value)>();
			AsnReader list = pdu.ReadSequence();
			while (list.HasData)
			{
				AsnReader varbind = list.ReadSequence();
				varbinds.Add((varbind.ReadObjectIdentifier(), varbind.ReadEncodedValue().ToArray()));
			}

			bool isSet = tag == SetRequest;
			string communityText = Encoding.UTF8.GetString(community);
			this.Requests.Enqueue((tag == GetRequest ? "get" : isSet ? "set" : "other") + " " + communityText + " " + string.Join(",", varbinds.ConvertAll(v => v.Oid)));
			DeviceDescription device = this.printer.Device;
			if (version != 0 || (tag != GetRequest && !isSet) || communityText != (isSet ? device.SnmpSetCommunity : device.SnmpGetCommunity))
			{
				return null;
			}

			int error = NoError;
			int errorIndex = 0;
			var values = new OidValue[varbinds.Count];
			for (int i = 0; i < varbinds.Count && error == NoError; i++)
			{
				error = isSet ? this.CheckSet(varbinds[i].Oid, varbinds[i].Value, out values[i]) : this.CheckGet(varbinds[i].Oid, out values[i]);
				errorIndex = error == NoError ? 0 : i + 1;
			}
			if (isSet && error == NoError)
			{
				for (int i = 0; i < varbinds.Count; i++)
				{
					this.printer.Oids.Put(varbinds[i].Oid, values[i]);
				}
			}

			var writer = new AsnWriter(AsnEncodingRules.BER);
			using (writer.PushSequence())
			{
				writer.WriteInteger(version);
				writer.WriteOctetString(community);
				using (writer.PushSequence(GetResponse))
				{
					writer.WriteInteger(requestId);
					writer.WriteInteger(error);
					writer.WriteInteger(errorIndex);
					using (writer.PushSequence())
					{
						for (int i = 0; i < varbinds.Count; i++)
						{
							using (writer.PushSequence())
							{
								writer.WriteObjectIdentifier(varbinds[i].Oid);
								if (error != NoError || isSet)
								{
									writer.WriteEncodedValue(varbinds[i].Value);
								}
								else
								{
									Write(writer, values[i]);
								}
							}
						}
					}
				}
			}
			return writer.Encode();
		}

		private int CheckGet(string oid, out OidValue value)
		{
			value = this.printer.Oids.Get(oid);
			return value == null ? NoSuchName : NoError;
		}

		/// <summary>
		/// Checks one varbind of a SET and gives the value to store: only writable OIDs (others are noSuchName),
		/// with a value of their type (else badValue). Devices' special SET OIDs (password flows) are checked here.
		/// </summary>
		private int CheckSet(string oid, byte[] encoded, out OidValue value)
		{
			value = null;
			OidValue current = this.printer.Oids.Get(oid);
			if (current == null || !current.Writable)
			{
				return NoSuchName;
			}
			AsnReader reader = new AsnReader(encoded, AsnEncodingRules.BER);
			Asn1Tag tag = reader.PeekTag();
			if (current.Integer.HasValue && tag.HasSameClassAndValue(Asn1Tag.Integer) && reader.TryReadInt32(out int number))
			{
				value = new OidValue { Integer = number, Writable = true };
			}
			else if (!current.Integer.HasValue && current.ObjectId == null && tag.HasSameClassAndValue(Asn1Tag.PrimitiveOctetString))
			{
				value = new OidValue { Hex = Convert.ToHexString(reader.ReadOctetString()), Writable = true };
			}
			return value == null ? BadValue : NoError;
		}

		private static void Write(AsnWriter writer, OidValue value)
		{
			if (value.Integer.HasValue)
			{
				writer.WriteInteger(value.Integer.Value);
			}
			else if (value.ObjectId != null)
			{
				writer.WriteObjectIdentifier(value.ObjectId);
			}
			else
			{
				writer.WriteOctetString(value.GetBytes());
			}
		}

		public void Dispose()
		{
			this.stopped = true;
			this.socket.Dispose();
		}
	}
}
