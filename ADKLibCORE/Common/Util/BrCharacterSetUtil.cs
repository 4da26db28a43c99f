using System.Text;

namespace Norvirex.Common.Util
{
	/// <summary>
	/// Text in a device's character set.
	/// </summary>
	public static class BrCharacterSetUtil
	{
		/// <summary>Encodes the text in the character set (an unknown one as UTF-8).</summary>
		public static byte[] Convert(string text, BrCharacterSet charSet)
		{
			return GetEncoding(charSet).GetBytes(text);
		}

		internal static Encoding GetEncoding(BrCharacterSet charSet)
		{
			switch (charSet)
			{
				case BrCharacterSet.ASCII:
					return Encoding.ASCII;
				case BrCharacterSet.ISO_8859_1:
					return Encoding.Latin1;
				default:
					return Encoding.UTF8;
			}
		}
	}
}
