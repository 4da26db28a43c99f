using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Norvirex.Common;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using Norvirex.Connection.Network;
using StandInPrinter;
using Xunit;
using static Norvirex.Common.DeviceControl.BrOID;

namespace LocalFirmUpdateTool.Tests
{
	public class SnmpTests
	{
		// reference 01 §4.9
		private const string DiscoveryGet = "307102010004067075626C6963A0640201000201000201003059301506112B060104019303020309040201050501000500300C06082B0601020101020005003011060D2B060104010B020309010103000500300E060A2B0601020102020106010500300F060B2B060102011903020103010500";
		private const string SysDescrGet = "302602010004067075626C6963A019020101020100020100300E300C06082B060102010101000500";
		private const string SysDescrReply = "303202010004067075626C6963A225020101020100020100301A301806082B06010201010100040C41434D45205072696E746572";
		private const string NoSuchNameReply = "302602010004067075626C6963A219020101020102020101300E300C06082B060102010101000500";
		private const string PasswordVerifySet = "302D0201000408696E7465726E616CA31E02010002010002010030133011060D2B0601040189580203040106000400";

		private static string Latin1Hex(string text) => Convert.ToHexString(Encoding.Latin1.GetBytes(text));

		[Fact]
		public void CodecEncodesAndDecodesTheReferenceVectors()
		{
			var mibs = new List<BrMIB> { new OID_SerialNumber().Mib, new OID_VendorID().Mib, new OID_StatusDisplay().Mib, new OID_InterfaceMacAddress().Mib, new OID_ModelName().Mib };
			Assert.Equal(DiscoveryGet, Convert.ToHexString(new BrSnmpPacket(0, mibs, 0, "public").ReadPacket()));
			var get = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, 1, 0, "public");
			get.AddVarbind(new OID_VendorName().Mib);
			Assert.Equal(SysDescrGet, Convert.ToHexString(get.Packet.ReadPacket()));
			var set = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.SetRequest, 0, 0, "internal");
			set.AddVarbind(new BrOIDSetter.OID_PasswordVerify(new byte[0]).Mib, new BrAsn1OctetString(new byte[0]));
			Assert.Equal(PasswordVerifySet, Convert.ToHexString(set.Packet.ReadPacket()));

			// a decoded request encodes again to the same id, community and varbinds; it is no reply
			var decoded = new BrSnmpPacket(Convert.FromHexString(SysDescrGet));
			Assert.Equal(SysDescrGet, Convert.ToHexString(decoded.ReadPacket()));
			Assert.False(decoded.IsValidPacket());
			Assert.False(new BrSnmpPacket(Convert.FromHexString(SysDescrReply.Substring(0, 40))).IsValidPacket());

			var reply = new BrSnmpPacket(Convert.FromHexString(SysDescrReply));
			Assert.True(reply.IsValidPacket());
			var result = new BrSnmpResult(reply);
			Assert.Equal(BrSnmpResult.SnmpState.SuccessRequest, result.State);
			Assert.Equal("1.3.6.1.2.1.1.1.0", result.Results[0].Key.Original);
			Assert.Equal("ACME Printer", ((BrAsn1OctetString)result.Results[0].Value).GetStringValue());
			var noSuchName = new BrSnmpPacket(Convert.FromHexString(NoSuchNameReply));
			Assert.Equal(2, noSuchName.GetError());
			Assert.Equal(BrSnmpResult.SnmpState.ErrorRequestNoSuchName, new BrSnmpResult(noSuchName).State);
		}

		[Fact]
		public void EvaluateOIDsReadsTypedValuesInTheDeviceCharacterSet()
		{
			var device = new DeviceDescription
			{
				Address = "127.0.0.10",
				Oids = new Dictionary<string, OidValue>
				{
					["1.3.6.1.2.1.43.7.1.1.4.1.1"] = new OidValue { Integer = 4 },
					["1.3.6.1.2.1.1.6.0"] = new OidValue { Hex = Latin1Hex("Büro") },
					["1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2.16"] = new OidValue { Hex = Latin1Hex("FIRMID=\"Ä\"") },
					["1.3.6.1.4.1.2435.2.3.9.2.101.2.1.1.0"] = new OidValue { Integer = 0 },
					["1.3.6.1.2.1.43.8.2.1.13.1.1"] = new OidValue { String = "Auto" },
					["1.3.6.1.2.1.43.9.2.1.7.1.2"] = new OidValue { String = "Tray 1" },
					["1.3.6.1.4.1.2435.2.3.9.1.1.7.0"] = new OidValue { String = "" },
				},
			};
			using var printer = Printer.Start(device);
			using var client = new BrNetworkSnmpClient();
			Assert.True(client.Connect(device.Address));
			var model = new OID_ModelName();
			var location = new OID_Location();
			var schema = new OID_JsonSchema();
			var scan = new OID_ScanSupport();
			var fax = new OID_FaxSupport();
			var mac = new OID_LanMac();
			var sub1 = new OID_FirmwareSub1Version();
			var unknown = new OID_PhoenixVersion();
			var oid = new BrOID(client);
			oid.EvaluateOIDs(new List<MIBQueryObject> { model, location, schema, scan, fax, mac, sub1, unknown }, 1000, 3);

			Assert.Equal(BrCharacterSet.ISO_8859_1, oid.GetDeviceCharacterSet(1000, 3));
			Assert.Equal("ACME Printer 1000", model.GetValue());
			Assert.Equal("Büro", location.GetValue());
			Assert.Equal(3, schema.GetValue());
			Assert.True(scan.GetValue());
			Assert.False(fax.GetValue());
			Assert.Equal(new byte[] { 0x00, 0x80, 0x77, 0x00, 0x00, 0x01 }, mac.GetValue());
			List<string> lines = sub1.GetValue();
			Assert.Equal(16, lines.Count);
			Assert.Equal("FIRMVER=\"1.23\"", lines[3]);
			Assert.Equal("FIRMID=\"Ä\"", lines[15]);
			Assert.True(unknown.IsEvaluated());
			Assert.Null(unknown.GetValue());

			// the same tray queries again, with trays the device does not report; an emulation string without "CMD:"
			var feeding = new OID_PrintPaperFeedingTraysSupport();
			var ejection = new OID_PrintPaperEjectionTray();
			var hbp = new OID_PrintHBPSupport();
			for (int i = 0; i < 2; i++)
			{
				oid.EvaluateOIDs(new List<MIBQueryObject> { feeding, ejection, hbp }, 1000, 3);
				Assert.Equal(new[] { BrPaperFeedingTray.AutoTray }, feeding.GetValue());
				Assert.Equal(new[] { BrPaperEjectionTray.Tray1 }, ejection.GetValue());
				Assert.False(hbp.GetValue());
			}
		}

		[Fact]
		public void EvaluateOIDsWithoutAnswerEndsNotEvaluatedAfterItsTries()
		{
			using var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.10" });
			foreach ((string address, string community) in new[] { ("127.0.0.10", "wrong"), ("127.0.0.17", "public") })
			{
				using var client = new BrNetworkSnmpClient();
				Assert.True(client.Connect(address));
				var schema = new OID_JsonSchema();
				var watch = Stopwatch.StartNew();
				new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { schema }, 200, 2, community);
				Assert.False(schema.IsEvaluated());
				Assert.InRange(watch.ElapsedMilliseconds, 390, 3000);
			}
			Assert.Equal(2, printer.Snmp.Requests.Count);
		}

		[Fact]
		public void UpdateOIDsSetsWritableObjectsAndReportsErrors()
		{
			using var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.11", Location = "Lab 1" });
			using var client = new BrNetworkSnmpClient();
			Assert.True(client.Connect("127.0.0.11"));
			var location = new BrOIDSetter.OID_Location("Lab 2", BrCharacterSet.UTF8);
			var unknown = new BrOIDSetter.OID_WlanName("wlan", BrCharacterSet.UTF8);
			var wrongType = new BrOIDSetter.IntegerMIBSetObject(BrOIDSetter.MIBSetType.Scalar, "1.3.6.1.2.1.1.4", 5);
			new BrOIDSetter(client).UpdateOIDs(new List<BrOIDSetter.MIBSetObject> { location, unknown, wrongType }, 1000, 3);

			Assert.Equal(BrOIDSetter.FunctionState.Success, location.State);
			Assert.Equal(BrOIDSetter.FunctionState.ErrorTargetNotFound, unknown.State);
			Assert.Equal(BrOIDSetter.FunctionState.ErrorSet, wrongType.State);
			var read = new OID_Location();
			new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { read }, 1000, 3);
			Assert.Equal("Lab 2", read.GetValue());

			var silent = new BrOIDSetter.OID_Location("Lab 3", BrCharacterSet.UTF8);
			new BrOIDSetter(client).UpdateOIDs(new List<BrOIDSetter.MIBSetObject> { silent }, 200, 2, "public");
			Assert.False(silent.IsEvaluated());
			Assert.Equal(BrOIDSetter.FunctionState.ErrorConnection, silent.State);
		}
	}
}
