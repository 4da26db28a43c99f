using System.Text;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// The LPD "receive a printer job" command (RFC 1179): the queue, the control file from the LprContext and
	/// the data file from an IBrReadStream (such as BrPDLStream), each step acknowledged by the printer with one 0 byte.
	/// </summary>
	public class BrLprJobCommand : BrLprCommand
	{
		public BrLprJobCommand(string queue, BrLprClient.LprContext context, IBrReadStream data)
		{
			mQueue = queue;
			mContext = context;
			mData = data;
		}

		internal override BrPrintState Send(IBrConnection connection)
		{
			string name = mContext.getJobIDString() + mContext.HostName;
			string control = "H" + mContext.HostName + "\nP" + mContext.User + "\nJ" + mContext.Document
				+ "\nN" + mContext.Document + "\nldfA" + name + "\n";

			// the count of the bytes that the stream gives (GetLength also counts a page whose file cannot be opened)
			byte[] buffer = new byte[8192];
			int length;
			long count = 0;
			while ((length = mData.Read(buffer, 0, buffer.Length)) > 0)
			{
				count += length;
			}
			mData.Reset();

			if (!Acknowledged(connection, "\u0002" + mQueue + "\n")
				|| !Acknowledged(connection, "\u0002" + Encoding.UTF8.GetByteCount(control) + " cfA" + name + "\n")
				|| !Acknowledged(connection, control + "\0")
				|| !Acknowledged(connection, "\u0003" + count + " dfA" + name + "\n"))
			{
				return mCancel ? BrPrintState.ErrorPrintCancelJob : BrPrintState.ErrorPrint;
			}

			while ((length = mData.Read(buffer, 0, buffer.Length)) > 0)
			{
				if (mCancel)
				{
					return BrPrintState.ErrorPrintCancelJob;
				}
				connection.Send(buffer, 0, length);
			}
			return Acknowledged(connection, "\0") ? BrPrintState.Success : mCancel ? BrPrintState.ErrorPrintCancelJob : BrPrintState.ErrorPrint;
		}

		internal override void Cancel()
		{
			mCancel = true;
		}

		/// <summary>
		/// Sends the text and reads the printer's acknowledgement.
		/// </summary>
		/// <returns>whether the printer answered 0</returns>
		private static bool Acknowledged(IBrConnection connection, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			connection.Send(bytes, 0, bytes.Length);
			byte[] ack = new byte[1];
			return connection.Receive(ack, 0, 1) == 1 && ack[0] == 0;
		}

		private string mQueue;
		private BrLprClient.LprContext mContext;
		private IBrReadStream mData;
		private bool mCancel;
	}
}
