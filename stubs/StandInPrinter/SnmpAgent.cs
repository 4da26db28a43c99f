// Stand-in printer (not product code): stands in for the printer's SNMP v1 agent on udp 161 of the
// device's own address. GET and SET on the device's OID table, with the description's get/set communities
// (a request with another community is dropped). Written on System.Formats.Asn1, apart from the project's
// own SNMP code, so that a bug shared by both cannot hide itself. The device password flows (plain verify and
// set, the 20-byte challenge with its SHA1 response, the AES-128-ECB change blocks) are checked here too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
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

		private const string PasswordVerifyOid = "1.3.6.1.4.1.1240.2.3.4.1.6.0";
		private const string PasswordOid = "1.3.6.1.4.1.1240.2.3.4.1.7.0";
		/// <summary>Negotiation: "1.0" gives a challenge, "2.0" confirms the password, "3.0" changes it.</summary>
		private const string NegotiationOid = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.";

		private readonly Printer printer;
		private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		private volatile bool stopped;
		/// <summary>SHA1 of the password's UTF-8 bytes: all that a check needs (a hash-only change leaves no text).</summary>
		private byte[] passwordHash;
		/// <summary>The last challenge given, until a confirm or change uses it.</summary>
		private byte[] challenge;

		/// <summary>Every request received, as "get|set|other community oid,oid,...", answered or not.</summary>
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		public SnmpAgent(Printer printer)
		{
			this.printer = printer;
			this.passwordHash = SHA1.HashData(Encoding.UTF8.GetBytes(printer.Device.Password ?? string.Empty));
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
					if (values[i] != null)
					{
						this.printer.Oids.Put(varbinds[i].Oid, values[i]);
					}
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
			if (oid == NegotiationOid + "1.0")
			{
				this.challenge = RandomNumberGenerator.GetBytes(20);
				value = new OidValue { Hex = Convert.ToHexString(this.challenge) };
				return NoError;
			}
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
			if (oid == PasswordVerifyOid || oid == PasswordOid || oid == NegotiationOid + "2.0" || oid == NegotiationOid + "3.0")
			{
				AsnReader octets = new AsnReader(encoded, AsnEncodingRules.BER);
				return octets.PeekTag().HasSameClassAndValue(Asn1Tag.PrimitiveOctetString) ? this.CheckPassword(oid, octets.ReadOctetString()) : BadValue;
			}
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

		/// <summary>
		/// The password flows: verify (the password's bytes), set (plain), confirm (C ‖ N ‖ SHA1(N ‖ C ‖ SHA1(pw)) for the
		/// last challenge C) and change (decrypted with SHA1(pw)[0..16]; 64 bytes carry the new password, 48 its SHA1).
		/// </summary>
		private int CheckPassword(string oid, byte[] data)
		{
			byte[] hash = this.passwordHash;
			if (oid == PasswordVerifyOid)
			{
				return SHA1.HashData(data).AsSpan().SequenceEqual(hash) ? NoError : BadValue;
			}
			if (oid == PasswordOid)
			{
				this.SetPassword(data);
				return NoError;
			}
			byte[] c = this.challenge;
			this.challenge = null;
			if (c == null)
			{
				return BadValue;
			}
			if (oid == NegotiationOid + "2.0")
			{
				bool right = data.Length == 60 && data.AsSpan(0, 20).SequenceEqual(c)
					&& SHA1.HashData([.. data.AsSpan(20, 20), .. c, .. hash]).AsSpan().SequenceEqual(data.AsSpan(40));
				return right ? NoError : BadValue;
			}
			if (data.Length != 64 && data.Length != 48)
			{
				return BadValue;
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = hash[..16];
				byte[] a = aes.DecryptEcb(data, PaddingMode.None);
				// both forms: C[0..8] at 0, C[8..16] at 16, C[16..20] at 32 and SHA1(old)[16..20] at 36
				if (!a.AsSpan(0, 8).SequenceEqual(c.AsSpan(0, 8)) || !a.AsSpan(16, 8).SequenceEqual(c.AsSpan(8, 8))
					|| !a.AsSpan(32, 4).SequenceEqual(c.AsSpan(16, 4)) || !a.AsSpan(36, 4).SequenceEqual(hash.AsSpan(16, 4)))
				{
					return BadValue;
				}
				if (a.Length == 48)
				{
					// A2_2: Hn[0..8] at 8, Hn[8..16] at 24, Hn[16..20] at 40, SHA1(old)[16..20] at 44
					if (!a.AsSpan(44, 4).SequenceEqual(hash.AsSpan(16, 4)))
					{
						return BadValue;
					}
					this.passwordHash = [.. a.AsSpan(8, 8), .. a.AsSpan(24, 8), .. a.AsSpan(40, 4)];
					this.printer.Device.Password = null; // the device now knows only the hash
					return NoError;
				}
				// A2_1: P (32 bytes) at 8, 24, 40 (8 each) and 56; C[16..20] at 48, then four times the length n
				byte[] p = [.. a.AsSpan(8, 8), .. a.AsSpan(24, 8), .. a.AsSpan(40, 8), .. a.AsSpan(56, 8)];
				int n = a[52];
				if (!a.AsSpan(48, 4).SequenceEqual(c.AsSpan(16, 4)) || n > 32)
				{
					return BadValue;
				}
				this.SetPassword(p[..n]);
				return NoError;
			}
		}

		private void SetPassword(byte[] password)
		{
			this.printer.Device.Password = Encoding.UTF8.GetString(password);
			this.passwordHash = SHA1.HashData(password);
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
