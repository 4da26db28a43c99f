using System;


namespace Norvirex.DataControl
{
    public class BrIllegalFormatException : Exception
    {
        public BrIllegalFormatException(string arg0, Exception arg1) : base(arg0, arg1) { }
        public BrIllegalFormatException(string arg0) : base(arg0) { }
        public BrIllegalFormatException(Exception arg0) : base(arg0.Message, arg0) { }
    }
}
