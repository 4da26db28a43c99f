namespace DeployLib
{
    /// <summary>How settings and files reach the device.</summary>
    public enum SettingCommunicationMode
    {
        /// <summary>The print port (USB, or TCP 9100).</summary>
        NetworkDirect,
        /// <summary>Phoenix (HTTP); PhoenixSessionManager keeps its sessions alive.</summary>
        Phoenix,
        /// <summary>Requests that a device with a Phoenix data port does not take over the print port.</summary>
        SecureConnection
    }
}
