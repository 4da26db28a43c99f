using System;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    /// <summary>The exact values of the capabilities' constrained attribute.</summary>
    public enum BrConstrained
    {
        admin_lock,
        secure_function_lock,
    }

    /// <summary>The device's capabilities document (GET /phoenix/capabilities).</summary>
    [Serializable]
    [XmlRoot("capabilities")]
    public class BrMfpCapabilities : BrXmlRootElement, IBrCapabilities
    {
        [XmlAttribute("status")]
        public string Status { get; set; }

        [XmlAttribute("constrained")]
        public string Constrained { get; set; }

        [XmlElement("dpk")]
        public BrCapabilityItem Dpk { get; set; }

        [XmlElement("data_port")]
        public BrCapabilityItem DataPort { get; set; }

        [XmlElement("action")]
        public BrCapabilityItem Action { get; set; }

        public bool isSuccess() { return Status == "success"; }

        public bool SupportDPK() { return Dpk != null && Dpk.Supported; }

        public bool SupportDataPort() { return DataPort != null && DataPort.Supported; }

        public bool SupportAction() { return Action != null && Action.Supported; }
    }
}
