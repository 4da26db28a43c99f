/*
 * Sends an LPR job by taking a connection from the socket base class and handing it to the command
 * object given at construction, which does the actual protocol exchange. Send and executeCommand
 * turn every failure into a BrPrintState value instead of letting exceptions escape. Cancel can be
 * called while a send is running: it sets a flag, cancels the command and shuts down the open
 * connection, and the catch block then reports the job as cancelled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// LPRプロトコルクライアントの基底クラス
	/// </summary>
	public abstract class BrLprClient : BrSocketClient, IBrPrintClient, IBrSocketClient, IDisposable
	{
		/// <summary>
		/// 印刷者情報
		/// </summary>
		public class LprContext
		{
			/// <summary>
			/// ユーザー
			/// </summary>
			public string User = "Android";
			/// <summary>
			/// PagescriptPrintの使用
			/// </summary>
			public bool PScriptPrint = true;
			/// <summary>
			/// ジョブを生成するホスト名
			/// </summary>
			public string HostName = "";
			/// <summary>
			/// ジョブ識別子
			/// </summary>
			public int JobID;
			/// <summary>
			/// 印刷ドキュメント
			/// </summary>
			public string Document = "";

			/// <summary>
			/// ジョブ識別子の文字列化
			/// </summary>
			/// <returns>ジョブ識別子の文字列</returns>
			public string getJobIDString()
			{
				// Only the last three decimal digits are kept and zero-padded, so JobID 12345
				// gives "345" and JobID 7 gives "007"; a negative JobID keeps its sign through %
				// and formats as, for example, "-005".
				int id = this.JobID % 1000;
				return string.Format("{0:D3}", id);
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="command">LPRコマンダー</param>
		public BrLprClient(BrLprCommand command)
		{
			// The command may be null here; that case is only detected when executeCommand runs.
			mCommand = command;
		}

		/// <summary>
		/// 送信してくれる便利な方
		/// </summary>
		/// <returns>結果状態</returns>
		public BrPrintState Send()
		{
			return this.executeCommand();
		}

		/// <summary>
		/// 送信処理
		/// </summary>
		/// <returns>結果</returns>
		public BrPrintState executeCommand()
		{
			// ErrorPrint is what the caller gets when GetConnection or the command's Send throws
			// before any other code has been chosen.
			BrPrintState ret = BrPrintState.ErrorPrint;

			try
			{
				if (this.mCommand == null)
				{
					ret = BrPrintState.ErrorPrintInvalidArgument;
					// The throw only jumps to the catch block, which keeps the error code set just
					// above unless a cancel has been requested.
					throw new Exception();
				}

				// The connection is stored in a field rather than a local so that Cancel can shut
				// it down while the command is still using it.
				this.mConnection = this.GetConnection();
				if (this.mConnection == null)
				{
					ret = BrPrintState.ErrorPrintConnectionFailure;
					throw new Exception();
				}

				// A state returned normally by the command is passed through as is, even if Cancel
				// was called during the send.
				ret = this.mCommand.Send(this.mConnection);
				return ret;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Caught Exception: {0}", (object)ex.Message);
				// A cancel takes priority over any earlier error code, so an exception caused by
				// Cancel shutting the connection is reported as ErrorPrintCancelJob rather than as
				// a generic print error.
				if (mCancel)
				{
					ret = BrPrintState.ErrorPrintCancelJob;
				}
			}
			return ret;
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		public override void Cancel()
		{
			// The flag is set before the command and connection are touched, so any exception that
			// the shutdown triggers inside executeCommand is already seen as a cancellation.
			mCancel = true;
			if(mCommand != null)
			{
				mCommand.Cancel();
			}
			if (mConnection != null)
			{
				mConnection.Shutdown(BrConnectionDirection.Both);
			}
		}

		private const int CONNECT_TIMEOUT = 10000;
		private const int CONNECT_TRYCOUNT = 3;
		private bool mCancel;
		private BrLprCommand mCommand;
		private IBrConnection mConnection;
	}
}
