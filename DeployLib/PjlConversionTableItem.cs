namespace DeployLib
{
    /// <summary>One row of the PJL table: a setting's JSONPath and the OID or PJL variable it is sent as.</summary>
    public class PjlConversionTableItem
    {
        public const string TYPE_BINARY = "binary";
        public const string TYPE_INTEGER = "integer";
        public const string TYPE_STRING = "string";
        public const string TYPE_CHARSTRING = "charstring";
        public const string TYPE_BINARYDATETIME = "binarydatetime";
        public const string TYPE_BINARYTIME = "binarytime";
        public const string TYPE_BINARYHEX = "binaryhex";
        public const string TYPE_BOOL = "bool";
        public const string TYPE_BOOLCUSTOM1 = "boolcustom1";
        public const string TYPE_BOOLCUSTOM2 = "boolcustom2";
        public const string TYPE_INTSTRING = "intstring";
        public const string TYPE_PJL = "pjl";

        public enum ValueCheckType
        {
            AsIs,
            IPAddress,
            NodeName
        }

        public string JsonPath { get; set; }

        /// <summary>The OID, or the PJL variable name.</summary>
        public string Target { get; set; }

        /// <summary>The target for a device without RTC; may be null.</summary>
        public string TargetNonRtc { get; set; }

        public string Type { get; set; }

        public bool NoVerify { get; set; }

        public bool NeedReboot { get; set; }

        public ValueCheckType CheckType { get; set; }
    }
}
