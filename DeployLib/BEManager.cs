using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DeployLib
{
	public class BEManager
	{
		public enum Direction
		{
			Input,
			Output,
		};

		private static readonly List<string> _convertKeys = new List<string>() {
			@"$.settings.network.wlan_network.wireless.user_id",
			@"$.settings.network.wired_network.wired_8021x_authentication.user_id"
		};

		private static readonly List<string> _noReturnKeys = new List<string>() {
			@"$.settings.network.wlan_network.wireless.password",
			@"$.settings.network.wired_network.wired_8021x_authentication.password",
			@"$.settings.network.wlan_network.wireless.network_key"
		};

		public static bool NeedConvert(string property)
		{
			return _convertKeys.Contains(property) || _noReturnKeys.Contains(property);
		}
		public static bool IsNoReturnProperty(string property)
		{
			return _noReturnKeys.Contains(property);
		}

		public static byte[] ConvertToOutputData(string data)
		{
			return XorCipher.Apply(Encoding.UTF8.GetBytes(data));
		}

		public static string ConvertToInputData(byte[] data)
		{
			var byteArray = XorCipher.Apply(data);
			return Encoding.UTF8.GetString(byteArray);
		}

		private class XorCipher
		{
			private static readonly byte[] _key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

			public static byte[] Apply(byte[] data)
			{
				using (var buffer = new MemoryStream())
				{
					var chunkSize = (_key.Length);
					var dataLength = (data.Length);
					var times = (dataLength + chunkSize - 1) / chunkSize;
					for (int i = 0; i < times; ++i)
					{
						int curChunk = dataLength;
						if (dataLength > chunkSize)
						{
							curChunk = chunkSize;
							dataLength -= chunkSize;
						}
						for (int cnt = 0; cnt < curChunk; ++cnt)
						{
							var b = (byte)(data[cnt + (i * chunkSize)] ^ _key[cnt]);
							buffer.WriteByte(b);
						}
					}
					return buffer.ToArray();
				}
			}
		}
	}
}
