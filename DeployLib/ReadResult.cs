/*
 * Outcome of a read: a result kind, the received bytes and the errors gathered along the way.
 */
using System.Collections.Generic;

namespace DeployLib
{
    public class ReadResult
    {
        public enum ResultType
        {
            Done,
            Error,
            Canceled
        }

        public ReadResult(ResultType result, byte[] data, List<SettingErrorInfo> errors)
        {
            Result = result;
            Data = data;
            Errors = errors;
        }

        /// <summary>
        /// Data has a public setter, unlike Result and Errors, so callers may replace the payload
        /// after construction.
        /// </summary>
        public byte[] Data { get; set; }
        public ResultType Result { get; private set; }

        public List<SettingErrorInfo> Errors { get; private set; }
    }
}
