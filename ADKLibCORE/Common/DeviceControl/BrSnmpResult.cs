using System.Collections.Generic;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// The outcome of one SNMP request: its state and the reply's varbinds, in order.
	/// </summary>
	public class BrSnmpResult
	{
		public enum SnmpState
		{
			SuccessRequest,
			ErrorRequestNoSuchName,
			ErrorRequestFailed,
			ErrorTimeout
		}

		public BrSnmpResult()
		{
			Results = new List<KeyValuePair<BrMIB, BrAsn1Node>>();
		}

		/// <summary>The result of a reply: error-status 0 succeeds, 2 is noSuchName, any other fails.</summary>
		internal BrSnmpResult(BrSnmpPacket reply)
			: this()
		{
			int error = reply.GetError();
			State = error == 0 ? SnmpState.SuccessRequest : error == 2 ? SnmpState.ErrorRequestNoSuchName : SnmpState.ErrorRequestFailed;
			Results.AddRange(reply.GetResults());
		}

		public SnmpState State { get; set; }

		public List<KeyValuePair<BrMIB, BrAsn1Node>> Results { get; private set; }

		public BrCharacterSet CharSet { get; set; }
	}
}
