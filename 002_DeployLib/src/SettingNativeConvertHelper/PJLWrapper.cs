using System.Collections.Generic;

namespace SettingNativeConvertHelper
{
    /// <summary>The native (DPK) package wrapped in PJL for the print port.</summary>
    public class PJLWrapper
    {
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
    }
}
