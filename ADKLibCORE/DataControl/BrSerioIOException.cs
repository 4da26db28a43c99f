using System;
using System.IO;

namespace Norvirex.DataControl
{
    public class BrSerioIOException : IOException
    {
        /// <summary>The HTTP status of the failed call (0 = none).</summary>
        public int ErrorCode { get; }

        public BrSerioIOException(string message) : base(message)
        {
        }

        public BrSerioIOException(string message, Exception cause) : base(message, cause)
        {
        }

        public BrSerioIOException(string message, Exception cause, int errorCode) : base(message, cause)
        {
            ErrorCode = errorCode;
        }
    }
}
