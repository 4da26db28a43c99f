/*
 * An IO exception for the phoenix control. The three-argument form also carries an error code,
 * which CreatePhoenixIOException fills with the HTTP status or 0.
 */
using System;

namespace Norvirex.DataControl
{
    public class BrPhoenixIOException : BrSerioIOException
    {

        public BrPhoenixIOException(String detailMessage) : base(detailMessage)
        {
        }

        public BrPhoenixIOException(string message, Exception cause) : base(message, cause)
        {

        }

        public BrPhoenixIOException(string message, Exception cause, int errorCode) : base(message, cause, errorCode)
        {
        }
    }
}
