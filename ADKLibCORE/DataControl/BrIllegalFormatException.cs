/*
 * Exception for data whose shape the helpers cannot process; the cause-only constructor takes its
 * message from the cause.
 */
using System;


namespace Norvirex.DataControl
{
    public class BrIllegalFormatException : Exception
    {
        public BrIllegalFormatException(string message, Exception cause) : base(message, cause) { }
        public BrIllegalFormatException(string message) : base(message) { }
        public BrIllegalFormatException(Exception cause) : base(cause.Message, cause) { }
    }
}
