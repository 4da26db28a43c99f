/*
 * Builds and parses the ASCII-hex form of single PML get and set requests and replies. ToAsciiHex
 * writes a command byte, an OID block (MIB flag byte, arc count byte, then each remaining arc as
 * four hex digits) and, for Set only, a value block of type byte, length byte and data from a
 * TypeConverter chosen by TypeName. FromAsciiHex walks the same layout back, with an extra error
 * byte after the command in replies, and uses a caller-supplied OID-to-type map to pick the
 * converter that decodes the trailing data. The parsing helpers each recompute their offsets from
 * the raw string and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeployLib
{
    /// <summary>
    /// One PML parameter: command, reply error, full dotted OID, type name and value, filled either
    /// by a caller before ToAsciiHex or by FromAsciiHex.
    /// </summary>
    public class DmInfoParam
    {
        /// <summary>
        /// Request command bytes, written as the first two hex digits and accepted again by
        /// GetCommand.
        /// </summary>
        public static readonly byte COMMAND_GET = 0x00;
        public static readonly byte COMMAND_SET = 0x04;

        /// <summary>
        /// Type bytes that lead each value block; only these three codes are ever written.
        /// </summary>
        private static readonly byte PML_TYPE_SIGNED_INTEGER = 0x08;
        private static readonly byte PML_TYPE_STRING = 0x10;
        private static readonly byte PML_TYPE_BINARY = 0x14;

        /// <summary>
        /// Maps conversion-table type names to the type byte each converter writes; every name
        /// except the integer and string ones is sent as the binary type, and TYPE_INTSTRING and
        /// TYPE_PJL have no entry.
        /// </summary>
        public static readonly Dictionary<string, byte> TypeDic = new Dictionary<string, byte>
        {
            { PjlConversionTableItem.TYPE_BINARY, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_INTEGER, PML_TYPE_SIGNED_INTEGER },
            { PjlConversionTableItem.TYPE_STRING, PML_TYPE_STRING },
            { PjlConversionTableItem.TYPE_CHARSTRING, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_BINARYDATETIME, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_BINARYTIME, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_BINARYHEX, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_BOOL, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_BOOLCUSTOM1, PML_TYPE_BINARY },
            { PjlConversionTableItem.TYPE_BOOLCUSTOM2, PML_TYPE_BINARY },
        };

        /// <summary>
        /// Reply command bytes; each equals its request byte with the high bit set (0x00 | 0x80,
        /// 0x04 | 0x80).
        /// </summary>
        public static readonly byte REPLY_GET = 0x80;
        public static readonly byte REPLY_SET = 0x84;

        /// <summary>
        /// Reply error byte mapped to ErrorType; a byte not listed makes GetErrorType throw
        /// KeyNotFoundException, which FromAsciiHex turns into a null result.
        /// </summary>
        public static readonly Dictionary<byte, ErrorType> ErrorDic = new Dictionary<byte, ErrorType>()
        {
            { 0x00, ErrorType.None },
            { 0x80, ErrorType.UnknownCommand },
            { 0x81, ErrorType.BufferOverflow },
            { 0x82, ErrorType.ExecutionError },
            { 0x83, ErrorType.UnknownOid },
            { 0x84, ErrorType.UnsupportedOperation },
            { 0x85, ErrorType.InvalidValue },
            { 0x88, ErrorType.InvalidSyntax }
        };

        /// <summary>
        /// MIB flag byte for each OID prefix below, paired by name. None of the four prefixes
        /// begins another, so the StartsWith checks in GenerateOidString match at most one whatever
        /// their order.
        /// </summary>
        public static readonly byte OIDFLAG_BR_MIB = 0x00;
        public static readonly byte OIDFLAG_STANDARD_MIB = 0x01;
        public static readonly byte OIDFLAG_XCD_MIB = 0x02;
        public static readonly byte OIDFLAG_HP_MIB = 0x03;
        /// <summary>
        /// Prefixes include the trailing dot, so only the arcs after them are encoded as
        /// parameters.
        /// </summary>
        public static readonly string OID_BR_MIB = "1.3.6.1.4.1.2435.";
        public static readonly string OID_STANDARD_MIB = "1.3.6.1.2.1.";
        public static readonly string OID_XCD_MIB = "1.3.6.1.4.1.1240.";
        public static readonly string OID_HP_MIB = "1.3.6.1.4.1.11.";

        public SettingConverter.CommandType Command { get; set; }
        public ErrorType Error { get; set; }
        public string Oid { get; set; }
        public string TypeName { get; set; }
        /// <summary>
        /// On Set its runtime type must suit the converter for TypeName (int-convertible, any
        /// object for the string types, byte[], DateTime, an hour:minute string or bool); after
        /// FromAsciiHex it holds the decoded result.
        /// </summary>
        public object Value;

        public DmInfoParam()
        {
        }

        /// <summary>
        /// Concatenates command and OID hex, plus the value block for Set only, so a Get needs no
        /// Value. Example: a Set of integer 300 on OID 1.3.6.1.2.1.25.3 gives 04, then 01 02 0019
        /// 0003, then 08 02 012C.
        /// </summary>
        public string ToAsciiHex()
        {
            if (this.Command == SettingConverter.CommandType.Set && Value == null)
            {
                throw new Exception("Set request with no parameter!");
            }

            var sb = new StringBuilder()
                .Append(GenerateCommandString())
                .Append(GenerateOidString());

            if (Command == SettingConverter.CommandType.Set)
            {
                sb.Append(GenerateValueString());
            }

            return sb.ToString();
        }

        internal string GenerateCommandString()
        {
            // Any command other than Set, including both reply values, is written as the Get byte
            // 00.
            return Command.Equals(SettingConverter.CommandType.Set) ? COMMAND_SET.ToString("X2") : COMMAND_GET.ToString("X2");
        }

        internal string GenerateOidString()
        {
            StringBuilder sb = new StringBuilder();

            string oidflagString = null;
            string oiddepthString = null;
            string oidString;
            string oidparamString = null;

            // Picks the MIB flag from the OID prefix and strips the prefix, leaving the remaining
            // arcs; an OID under none of the four prefixes throws.
            if (Oid.StartsWith(OID_BR_MIB))
            {
                oidflagString = OIDFLAG_BR_MIB.ToString("X2");
                oidString = Oid.Replace(OID_BR_MIB, "");
            }
            else if (Oid.StartsWith(OID_STANDARD_MIB))
            {
                oidflagString = OIDFLAG_STANDARD_MIB.ToString("X2");
                oidString = Oid.Replace(OID_STANDARD_MIB, "");
            }
            else if (Oid.StartsWith(OID_XCD_MIB))
            {
                oidflagString = OIDFLAG_XCD_MIB.ToString("X2");
                oidString = Oid.Replace(OID_XCD_MIB, "");
            }
            else if (Oid.StartsWith(OID_HP_MIB))
            {
                oidflagString = OIDFLAG_HP_MIB.ToString("X2");
                oidString = Oid.Replace(OID_HP_MIB, "");
            }
            else
            {
                throw new Exception("Invalid OID was specified.");
            }

            // The arc count is written as two hex digits and each arc as four, so 25.3 becomes 02
            // + 0019 + 0003. An empty arc, as from a trailing dot, makes int.Parse throw; an arc
            // above 65535 produces more than four digits.
            oiddepthString = oidString.Split('.').Length.ToString("X2");
            var oidParamHexes = oidString.Split('.').ToList().Select(item => int.Parse(item).ToString("X4"));
            oidparamString = String.Join("", oidParamHexes.ToArray());
            sb.Append(oidflagString).Append(oiddepthString).Append(oidparamString);

            return sb.ToString();
        }

        internal string GenerateValueString()
        {
            // GetTypeConverter throws NotSupportedException for a name it does not know, and a
            // null TypeName throws before any matching.
            var converter = GetTypeConverter(this.TypeName);

            return converter.ConvertForward(Value);
        }

        /// <summary>
        /// Turns bytes into uppercase hex without separators, e.g. {0x0A, 0xFF} gives 0AFF. A
        /// failure, such as a null array, is written to the console and yields null instead of an
        /// exception.
        /// </summary>
        internal static string ByteArrayToHex(byte[] bytearray)
        {
            string hexValue = null;
            try
            {
                hexValue = BitConverter.ToString(bytearray).Replace("-", string.Empty);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error occurred.");
                Console.WriteLine(ex.StackTrace);
            }
            return hexValue;
        }

        internal static string CreateValueLength(string hexValue)
        {
            // Byte count of a hex string as two hex digits: 012C gives 02. Data of 256 or more
            // bytes yields more than two digits, e.g. 100.
            return (hexValue.Length / 2).ToString("X2");
        }

        /// <summary>
        /// Builds the OID-to-type-name lookup for FromAsciiHex; the Target OID and, when present,
        /// TargetNonRtc both map to the item's type, and a later item with the same OID overwrites
        /// an earlier one.
        /// </summary>
        internal static Dictionary<string, string> ConvertToDmInfoTypeDic(List<PjlConversionTableItem> pjlTable)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var item in pjlTable)
            {
                dic[item.Target] = item.Type;
                if (item.TargetNonRtc != null)
                {
                    dic[item.TargetNonRtc] = item.Type;
                }
            }
            return dic;
        }

        public static DmInfoParam FromAsciiHex(string asciihex, List<PjlConversionTableItem> pjlTable)
        {
            Dictionary<string, string> dmInfoDic = ConvertToDmInfoTypeDic(pjlTable);
            return FromAsciiHex(asciihex, dmInfoDic);
        }

        /// <summary>
        /// Returns null for input under four characters or when any step throws (unknown command or
        /// error byte, bad hex, unsupported type, input too short for an offset). An OID with no
        /// known type, or a message ending before the value block, still returns a parameter whose
        /// Value stays null.
        /// </summary>
        public static DmInfoParam FromAsciiHex(string asciihex, Dictionary<string, string> dmInfoDic)
        {
            if (asciihex.Length < 4)
            {
                return null;
            }
            DmInfoParam dmInfoParam = new DmInfoParam();
            try
            {
                dmInfoParam.Command = GetCommand(asciihex);
                if (IsReplyCommand(asciihex))
                {
                    // Only replies carry an error byte, at offset 2; requests are marked None.
                    dmInfoParam.Error = GetErrorType(asciihex);
                }
                else
                {
                    dmInfoParam.Error = ErrorType.None;
                }
                dmInfoParam.Oid = GetOid(asciihex);
                if (dmInfoParam.Oid != null)
                {
                    // The table is checked first; the two function-lock OIDs fall back to the PJL
                    // type, whose converter decodes to an empty string.
                    if (dmInfoDic.ContainsKey(dmInfoParam.Oid))
                    {
                        dmInfoParam.TypeName = dmInfoDic[dmInfoParam.Oid];
                    }
                    else if(SettingPjlConvertHelper.OID_SFL_FUNCLOCK_INIT.Equals(dmInfoParam.Oid)
                         || SettingPjlConvertHelper.OID_SFL_FUNCLOCK_SETTING.Equals(dmInfoParam.Oid))
                    {
                        dmInfoParam.TypeName = PjlConversionTableItem.TYPE_PJL;
                    }
                    // The value is decoded only when characters remain past the OID block, so a
                    // Get request leaves Value null.
                    if (dmInfoParam.TypeName != null && asciihex.Length > GetValuePartIndex(asciihex))
                    {
                        dmInfoParam.Value = GetValue(asciihex, dmInfoParam.TypeName);
                    }
                }
                return dmInfoParam;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True for the two reply bytes; the offset helpers use it to shift every later field by
        /// two characters for the reply error byte.
        /// </summary>
        internal static bool IsReplyCommand(string asciihex)
        {
            var commandType = GetCommand(asciihex);

            if (commandType == SettingConverter.CommandType.ReplyGet || commandType == SettingConverter.CommandType.ReplySet)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static SettingConverter.CommandType GetCommand(string asciihex)
        {
            // Only the four known command bytes are accepted; any other throws, which FromAsciiHex
            // reports as null.
            byte command = Convert.ToByte(asciihex.Substring(0, 2), 16);
            if (command == REPLY_GET)
            {
                return SettingConverter.CommandType.ReplyGet;
            }
            else if (command == REPLY_SET)
            {
                return SettingConverter.CommandType.ReplySet;
            }
            else if (command == COMMAND_GET)
            {
                return SettingConverter.CommandType.Get;
            }
            else if (command == COMMAND_SET)
            {
                return SettingConverter.CommandType.Set;
            }
            else
            {
                throw new Exception("PML command parse error!");
            }
        }

        internal static ErrorType GetErrorType(string asciihex)
        {
            // Reads the byte right after the command; only meaningful for replies.
            byte errorCode = Convert.ToByte(asciihex.Substring(2, 2), 16);
            return ErrorDic[errorCode];
        }

        internal static string GetOid(string asciihex)
        {
            // Input under eight characters is treated as having no OID.
            if (asciihex.Length < 8)
            {
                return null;
            }
            int oidMibFlagIndex = 2;
            if (IsReplyCommand(asciihex))
            {
                oidMibFlagIndex += 2;
            }
            byte oidMibFlag = Convert.ToByte(asciihex.Substring(oidMibFlagIndex, 2), 16);

            StringBuilder oidSb = new StringBuilder();
            // An unrecognised flag adds no prefix, so the result holds only the numeric arcs.
            if (oidMibFlag == OIDFLAG_BR_MIB)
            {
                oidSb.Append(OID_BR_MIB);
            }
            else if (oidMibFlag == OIDFLAG_STANDARD_MIB)
            {
                oidSb.Append(OID_STANDARD_MIB);
            }
            else if (oidMibFlag == OIDFLAG_XCD_MIB)
            {
                oidSb.Append(OID_XCD_MIB);
            }
            else if (oidMibFlag == OIDFLAG_HP_MIB)
            {
                oidSb.Append(OID_HP_MIB);
            }

            int oidLength = GetOidLength(asciihex);

            // Offset of the first arc, after command, flag and arc count: 6, or 8 in a reply. Each
            // arc is four hex digits read as an integer and joined with dots, e.g. flag 01 with
            // 00190003 gives 1.3.6.1.2.1.25.3.
            var oidLengthIndex = 4 + 2;
            if (IsReplyCommand(asciihex))
            {
                oidLengthIndex += 2;
            }

            for (int i = 0; i < oidLength; i++)
            {
                var oidParam = Convert.ToInt32(asciihex.Substring(oidLengthIndex + 4 * i, 4), 16);
                oidSb.Append(oidParam);
                if (i == oidLength - 1)
                {
                    break;
                }
                oidSb.Append(".");
            }

            return oidSb.ToString();
        }

        internal static int GetOidLength(string asciihex)
        {
            // The arc count sits after command and flag, at offset 4, or 6 in a reply.
            int oidLengthIndex = 4;
            if (IsReplyCommand(asciihex))
            {
                oidLengthIndex += 2;
            }
            return Convert.ToByte(asciihex.Substring(oidLengthIndex, 2), 16);
        }

        internal static int GetValuePartIndex(string asciihex)
        {
            // Start of the value block is 6 (8 in a reply) plus four per arc; for two arcs in a
            // request that is 14, where the type byte sits, with the length byte at 16 and data
            // from 18.
            int valueLengthIndex = 6;
            if (IsReplyCommand(asciihex))
            {
                valueLengthIndex += 2;
            }
            int oidLength = GetOidLength(asciihex);
            return valueLengthIndex + 4 * oidLength;
        }

        internal static int GetValueLength(string asciihex)
        {
            int valueIndex = GetValuePartIndex(asciihex);
            // The length byte lies two characters past the type byte.
            return Convert.ToByte(asciihex.Substring(valueIndex + 2, 2), 16);
        }

        internal static object GetValue(string asciihex, string typeName)
        {
            int valuePartIndex = GetValuePartIndex(asciihex);
            // Skips the type and length bytes (four characters) and hands everything to the end of
            // the string to the converter; the length byte does not bound the data.
            int valueSkipIndex = valuePartIndex + 4;
            string chopValueStr = asciihex.Substring(valueSkipIndex);
            return GetTypeConverter(typeName).ConvertBackward(chopValueStr);
        }

        /// <summary>
        /// Eight bytes: year high and low (a year of 513 gives 0x02, 0x01), month, day, hour,
        /// minute, second and a zero byte.
        /// </summary>
        internal static byte[] ConvertToBinaryDateTime(DateTime dateTime)
        {
            var list = new List<byte>()
            {
                (byte)(dateTime.Year / 256),
                (byte)(dateTime.Year % 256),
                (byte)dateTime.Month,
                (byte)dateTime.Day,
                (byte)dateTime.Hour,
                (byte)dateTime.Minute,
                (byte)dateTime.Second,
                (byte)0,
            };
            return list.ToArray();
        }

        internal static DateTime ConvertFromBinaryDateTime(string binDateTimeStr)
        {
            List<byte> byteList = new List<byte>();
            // Reads whole byte pairs only, so a trailing odd character is ignored. Fewer than
            // eight bytes throws on indexing, and byte 7 is passed as milliseconds, so the zero
            // written by ConvertToBinaryDateTime comes back as zero.
            for (var i = 0; i < binDateTimeStr.Length - 1; i += 2)
            {
                var b = Convert.ToByte(binDateTimeStr.Substring(i, 2), 16);
                byteList.Add(b);
            }
            var year = byteList[0] * 256 + byteList[1];
            return new DateTime(year, byteList[2], byteList[3], byteList[4], byteList[5], byteList[6], byteList[7]);
        }

        internal static TypeConverter GetTypeConverter(string typeName)
        {
            // Exact, case-sensitive match on the type name; TYPE_STRING has no branch here and
            // ends at NotSupportedException like any unknown name.
            if (typeName.Equals(PjlConversionTableItem.TYPE_INTEGER))
            {
                return new IntegerTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_CHARSTRING))
            {
                return new CharStringTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_INTSTRING))
            {
                return new IntStringTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_BINARYHEX))
            {
                return new BinaryHexTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_BINARYDATETIME))
            {
                return new BinaryDateTimeTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_BINARYTIME))
            {
                return new BinaryTimeTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_BOOL))
            {
                return new BoolTypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_BOOLCUSTOM1))
            {
                return new BoolCustom1TypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_BOOLCUSTOM2))
            {
                return new BoolCustom2TypeConverter();
            }
            if (typeName.Equals(PjlConversionTableItem.TYPE_PJL))
            {
                return new NopTypeConverter();
            }
            throw new NotSupportedException();
        }

        public enum ErrorType
        {
            None,
            UnknownCommand,
            BufferOverflow,
            ExecutionError,
            UnknownOid,
            UnsupportedOperation,
            InvalidValue,
            InvalidSyntax
        }

        /// <summary>
        /// ConvertForward returns the whole value block (type byte, length byte, data hex);
        /// ConvertBackward receives only the data hex that follows those two bytes.
        /// </summary>
        internal interface TypeConverter
        {
            string ConvertForward(object value);
            object ConvertBackward(string input);
        }

        internal class IntegerTypeConverter : TypeConverter
        {
            public string ConvertForward(object input)
            {
                var sb = new StringBuilder();
                string valueHex;
                string valueLength;

                var typeHex = TypeDic[PjlConversionTableItem.TYPE_INTEGER].ToString("X2");
                var intValue = Convert.ToInt32(input);
                // Convert.ToInt32 accepts numeric text and other numerics but throws on overflow
                // or non-numeric text. The hex has no fixed width, so an odd digit count gets a
                // leading zero to stay whole bytes: 300 gives 12C, then 012C, length 02. A
                // negative number gives eight digits, e.g. -1 is FFFFFFFF.
                var hexValue = intValue.ToString("X");

                valueHex = (hexValue.Length % 2 == 1) ? "0" + hexValue : hexValue;

                valueLength = CreateValueLength(valueHex);

                sb.Append(typeHex).Append(valueLength).Append(valueHex);

                return sb.ToString();
            }

            public object ConvertBackward(string input)
            {
                // Splits the data hex into bytes and lets SettingUtils.ByteArrayToInteger combine
                // them; an odd-length input makes Substring throw on its last pair.
                List<byte> byteList = new List<byte>();
                for (var i = 0; i < input.Length; i += 2)
                {
                    var b = Convert.ToByte(input.Substring(i, 2), 16);
                    byteList.Add(b);
                }
                return SettingUtils.ByteArrayToInteger(byteList.ToArray());
            }
        }

        internal class CharStringTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string hexString;
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_CHARSTRING].ToString("X2");

                // Sends the value's text as UTF-8 bytes under the binary type, e.g. Ab becomes 14
                // 02 4162.
                string stringValue = value.ToString();

                hexString = ByteArrayToHex(Encoding.UTF8.GetBytes(stringValue));

                string valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                // Each hex pair becomes a char from 0 to 255; Latin-1 maps those chars back to the
                // same bytes, which are then decoded as UTF-8 so multi-byte characters survive.
                StringBuilder builder = new StringBuilder();
                for (var i = 0; i < input.Length; i += 2)
                {
                    var s = ((char)Convert.ToByte(input.Substring(i, 2), 16)).ToString();
                    builder.Append(s);
                }
                return Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(builder.ToString()));
            }
        }

        internal class IntStringTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string hexString;
                // Uses the char-string type byte, as TYPE_INTSTRING has no entry in TypeDic; the
                // number is sent as decimal text, e.g. 42 becomes 14 02 3432.
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_CHARSTRING].ToString("X2");

                string stringValue = value.ToString();

                hexString = ByteArrayToHex(Encoding.UTF8.GetBytes(stringValue));

                string valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                StringBuilder builder = new StringBuilder();
                for (var i = 0; i < input.Length; i += 2)
                {
                    var s = ((char)Convert.ToByte(input.Substring(i, 2), 16)).ToString();
                    builder.Append(s);
                }

                // Decodes the bytes as UTF-8 text, which must parse as an int or a FormatException
                // is thrown.
                if (int.TryParse(Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(builder.ToString())), out int value))
                {
                    return value;
                }
                else
                {
                    throw new FormatException();
                }
            }
        }

        internal class BinaryHexTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string hexString;
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_BINARYHEX].ToString("X2");

                // A value that is not a byte[] becomes null here, ByteArrayToHex returns null, and
                // CreateValueLength then throws on it.
                hexString = ByteArrayToHex(value as byte[]);

                string valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                List<byte> byteList = new List<byte>();
                for (var i = 0; i < input.Length; i += 2)
                {
                    var b = Convert.ToByte(input.Substring(i, 2), 16);
                    byteList.Add(b);
                }
                return byteList.ToArray();
            }
        }

        internal class BinaryDateTimeTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_BINARYDATETIME].ToString("X2");
                StringBuilder builder = new StringBuilder();
                // Value must be a DateTime; the eight-byte encoding always gives length 08.
                var hexString = ByteArrayToHex(ConvertToBinaryDateTime((DateTime)value));
                string valueLength = CreateValueLength(hexString);
                return builder.Append(typeHex).Append(valueLength).Append(hexString).ToString();
            }

            public object ConvertBackward(string input)
            {
                return ConvertFromBinaryDateTime(input);
            }
        }

        internal class BinaryTimeTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_BINARYTIME].ToString("X2");
                string hexString;
                string valueLength;

                // Value must be an hour:minute string; each part is parsed as a decimal byte, so
                // 08:30 becomes 08 1E and the block 1402081E. Parts outside 0 to 255, non-numeric
                // parts or a missing colon throw.
                var valueArray = ((string)value).Split(':');
                var data = new byte[2] { byte.Parse(valueArray[0]), byte.Parse(valueArray[1]) };

                hexString = ByteArrayToHex(data);
                valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                StringBuilder builder = new StringBuilder();
                // Reads the first two bytes as hour and minute and formats each with two digits,
                // e.g. 081E gives 08:30; any further bytes are ignored.
                var hour = Convert.ToInt32(input.Substring(0, 2), 16);
                var minute = Convert.ToInt32(input.Substring(2, 2), 16);
                builder.Append(hour.ToString("D2")).Append(":").Append(minute.ToString("D2"));
                return builder.ToString();
            }
        }

        internal class BoolTypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_BOOL].ToString("X2");
                string hexString;
                string valueLength;

                // True is sent as the ASCII digit 1 (0x31) and false as 0 (0x30), giving the block
                // 140131 or 140130.
                hexString = ByteArrayToHex((bool)value ? new byte[1] { 0x31 } : new byte[1] { 0x30 });
                valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                // The whole data hex is read as one number, so anything other than exactly 31 or
                // 30, extra bytes included, throws ArgumentException.
                var intValue = Convert.ToInt32(input, 16);
                if (intValue == 0x31)
                {
                    return true;
                }
                else if (intValue == 0x30)
                {
                    return false;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        internal class BoolCustom1TypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_BOOLCUSTOM1].ToString("X2");
                string hexString;
                string valueLength;

                // Same scheme as BoolTypeConverter but with the digit 2 for true and 1 for false.
                hexString = ByteArrayToHex((bool)value ? new byte[1] { 0x32 } : new byte[1] { 0x31 });
                valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                var intValue = Convert.ToInt32(input, 16);
                if (intValue == 0x32)
                {
                    return true;
                }
                else if (intValue == 0x31)
                {
                    return false;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        internal class BoolCustom2TypeConverter : TypeConverter
        {
            public string ConvertForward(object value)
            {
                StringBuilder builder = new StringBuilder();
                string typeHex = TypeDic[PjlConversionTableItem.TYPE_BOOLCUSTOM2].ToString("X2");
                string hexString;
                string valueLength;

                // True is the text 0 and false the text 100, both as ASCII digits, giving the
                // block 140130 or 1403313030.
                hexString = ByteArrayToHex((bool)value ? new byte[1] { 0x30 } : new byte[3] { 0x31, 0x30, 0x30 });
                valueLength = CreateValueLength(hexString);

                builder.Append(typeHex).Append(valueLength).Append(hexString);

                return builder.ToString();
            }

            public object ConvertBackward(string input)
            {
                StringBuilder builder = new StringBuilder();
                for (var i = 0; i < input.Length; i += 2)
                {
                    var s = ((char)Convert.ToByte(input.Substring(i, 2), 16)).ToString();
                    builder.Append(s);
                }

                // The bytes are read as decimal text, so 100 parses to 100 = 0x64 (false) and 0 to
                // 0 (true); other numbers throw ArgumentException and non-numeric text
                // FormatException.
                if (int.TryParse(builder.ToString(), out int value))
                {
                    if (value == 0x64)
                    {
                        return false;
                    }
                    else if (value == 0x00)
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else
                {
                    throw new FormatException();
                }
            }
        }

        /// <summary>
        /// Used for the PJL type: encodes to no characters and decodes to an empty string, so a Set
        /// with this type emits only command and OID.
        /// </summary>
        internal class NopTypeConverter : TypeConverter
        {
            public object ConvertBackward(string input)
            {
                return string.Empty;
            }

            public string ConvertForward(object value)
            {
                return string.Empty;
            }
        }
    }
}
