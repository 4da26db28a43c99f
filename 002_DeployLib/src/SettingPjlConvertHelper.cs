namespace DeployLib
{
    /// <summary>PJL framing and PML (DMINFO) commands of the PJL converter.</summary>
    public class SettingPjlConvertHelper
    {
        public const string PJL_UEL_START = "\u001B%-12345X@PJL\r\n";
        public const string PJL_UEL_END = "\u001B%-12345X";
        public const string PJL_PML = "@PJL DMINFO ASCIIHEX=\"{0}\"";

        /// <summary>Secure Function Lock: initialisation (PJL data, no value of its own).</summary>
        public const string OID_SFL_FUNCLOCK_INIT = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.1.0";

        /// <summary>Secure Function Lock: settings (PJL data, no value of its own).</summary>
        public const string OID_SFL_FUNCLOCK_SETTING = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.2.0";
    }
}
