using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SettingNativeConvertHelper
{
    /// <summary>
    /// The native (DPK) package wrapped in PJL for the print port. Request:
    /// UEL "@PJL\r\n@PJL DPK READ|WRITE ARCHIVED=ON|OFF ENCRYPTED=ON|OFF REBOOT=AUTO|ON|OFF SIZE=n\r\n" n bytes UEL;
    /// reply: "@PJL DPK READ|WRITE ERROR=code ARCHIVED=.. ENCRYPTED=.. REBOOT=.. SIZE=n\r\n" n bytes "\f".
    /// </summary>
    public class PJLWrapper
    {
        private const string UEL = DeployLib.SettingPjlConvertHelper.PJL_UEL_END;
        private const string DPK = "@PJL DPK ";

        public enum PackageCommand
        {
            Read,
            Write
        }

        /// <summary>Whether the device reboots after the package (anything but Off needs a reboot).</summary>
        public enum RebootSetting
        {
            Auto,
            Off,
            On
        }

        public enum ErrorType
        {
            Success,
            DoneWithSomeUnsupportedItems,
            InvalidPassword,
            EncDecError,
            AttributeError,
            PjlUelNotFound,
            HeaderError,
            DataError,
            UnpackError,
            InvalidDataSize,
            PrinterBusy,
            MemoryError,
            FileAccessError
        }

        /// <summary>Device error code (ERROR= of the reply, BrDPKStatus.Code) to its type.</summary>
        public static readonly Dictionary<int, ErrorType> ErrorDic = new Dictionary<int, ErrorType>
        {
            { 0, ErrorType.Success },
            { 1, ErrorType.DoneWithSomeUnsupportedItems },
            { 2, ErrorType.InvalidPassword },
            { 3, ErrorType.EncDecError },
            { 4, ErrorType.AttributeError },
            { 5, ErrorType.PjlUelNotFound },
            { 6, ErrorType.HeaderError },
            { 7, ErrorType.DataError },
            { 8, ErrorType.UnpackError },
            { 9, ErrorType.InvalidDataSize },
            { 10, ErrorType.PrinterBusy },
            { 11, ErrorType.MemoryError },
            { 12, ErrorType.FileAccessError },
        };

        public bool IsArchived { get; set; }

        public bool IsEncrypted { get; set; }

        public PackageCommand Command { get; set; }

        public RebootSetting Reboot { get; set; }

        public byte[] ContentBody { get; set; }

        public ErrorType Error { get; set; }

        /// <summary>The request bytes.</summary>
        public Task<byte[]> WrapPackageToByteArray()
        {
            var body = ContentBody ?? new byte[0];
            var header = string.Format("{0}{1}{2} ARCHIVED={3} ENCRYPTED={4} REBOOT={5} SIZE={6}\r\n", DeployLib.SettingPjlConvertHelper.PJL_UEL_START, DPK,
                Command.ToString().ToUpperInvariant(), IsArchived ? "ON" : "OFF", IsEncrypted ? "ON" : "OFF", Reboot.ToString().ToUpperInvariant(), body.Length);
            return Task.FromResult(Encoding.ASCII.GetBytes(header).Concat(body).Concat(Encoding.ASCII.GetBytes(UEL)).ToArray());
        }

        /// <summary>A reply: its error, flags and body. No header is a HeaderError, a short body an InvalidDataSize.</summary>
        public static PJLWrapper FromByteArray(byte[] data)
        {
            int bodyIndex, size;
            var header = ReadHeader(data, out bodyIndex, out size);
            var wrapper = new PJLWrapper { Error = ErrorType.HeaderError };
            int code;
            ErrorType error;
            if (header == null || !int.TryParse(header.GetValueOrDefault("ERROR"), out code) || !ErrorDic.TryGetValue(code, out error))
            {
                return wrapper;
            }
            wrapper.Command = header.ContainsKey("READ") ? PackageCommand.Read : PackageCommand.Write;
            wrapper.IsArchived = header.GetValueOrDefault("ARCHIVED") == "ON";
            wrapper.IsEncrypted = header.GetValueOrDefault("ENCRYPTED") == "ON";
            RebootSetting reboot;
            wrapper.Reboot = Enum.TryParse(header.GetValueOrDefault("REBOOT"), true, out reboot) ? reboot : RebootSetting.Auto;
            wrapper.ContentBody = data.Skip(bodyIndex).Take(size).ToArray();
            wrapper.Error = wrapper.ContentBody.Length == size ? error : ErrorType.InvalidDataSize;
            return wrapper;
        }

        /// <summary>Whether the reply is complete: its header, SIZE bytes and the form feed.</summary>
        public static bool IsEndOfData(byte[] received)
        {
            int bodyIndex, size;
            return ReadHeader(received, out bodyIndex, out size) != null && received.Length > bodyIndex + size && received[bodyIndex + size] == '\f';
        }

        /// <summary>The fields of the "@PJL DPK" line (name to value, "" for a word without "="), the index after the line and SIZE.</summary>
        private static Dictionary<string, string> ReadHeader(byte[] data, out int bodyIndex, out int size)
        {
            var text = Encoding.Latin1.GetString(data ?? new byte[0]);
            int start = text.IndexOf(DPK, StringComparison.Ordinal);
            int end = start < 0 ? -1 : text.IndexOf("\r\n", start, StringComparison.Ordinal);
            bodyIndex = end + 2;
            size = 0;
            if (end < 0)
            {
                return null;
            }
            var header = new Dictionary<string, string>();
            foreach (var field in text.Substring(start + DPK.Length, end - start - DPK.Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = field.Split(new[] { '=' }, 2);
                header[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }
            return int.TryParse(header.GetValueOrDefault("SIZE"), out size) ? header : null;
        }
    }
}
