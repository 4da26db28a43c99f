using System.Collections.Generic;

namespace DeployLib
{
    /// <summary>
    /// Represents Send result.
    /// </summary>
    public class SendResult
    {
        /// <summary>
        /// Canceled results carry any errors logged before cancellation but add none of their own.
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Send has successfully finished.
            /// </summary>
            Done,
            /// <summary>
            /// Send has not finished by an error or errors.
            /// </summary>
            Error,
            /// <summary>
            /// Send has been canceled in the middle.
            /// </summary>
            Canceled
        }

        /// <summary>
        /// The list is stored as passed, not copied. Done results from the controller carry an
        /// empty list.
        /// </summary>
        public SendResult(ResultType result, List<SettingErrorInfo> errors)
        {
            this.Result = result;
            this.Errors = errors;
        }

        /// <summary>
        /// Gets a result of a last Send process.
        /// </summary>
        public ResultType Result { get; private set; }

        /// <summary>
        /// Gets all of errors logged on the Send process.
        /// </summary>
        public List<SettingErrorInfo> Errors { get; private set; }
    }
}
