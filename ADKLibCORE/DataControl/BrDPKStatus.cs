using System.Runtime.Serialization;

namespace Norvirex.DataControl
{
    /// <summary>dpk/status reply; Code is one of the DPK error codes (0 = Success).</summary>
    [DataContract]
    public class BrDPKStatus
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }
    }
}
