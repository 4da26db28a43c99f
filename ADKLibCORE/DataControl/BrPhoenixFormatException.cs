/*
 * An exception for format errors. The cause-only constructor copies the cause's message, and the
 * parameterless one keeps the default message.
 */
using System;

namespace Norvirex.DataControl
{
    public class BrPhoenixFormatException : Exception
    {

        public BrPhoenixFormatException(String detailMessage) : base(detailMessage)
        {

        }

        public BrPhoenixFormatException(String detailMessage, Exception throwable) : base(detailMessage, throwable)
        {
        }

        public BrPhoenixFormatException(Exception throwable) : base(throwable.Message, throwable)
        {
        }

        public BrPhoenixFormatException()
        {
        }
    }
}
