using System.IO;



namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// メモリの塊
	/// </summary>
	public abstract class BrPDLDataBlock : IBrReadStream, BrCancelToken
	{
		/// <summary>
		/// データの読み込み
		/// </summary>
		/// <param name="buffer">バッファ</param>
		/// <param name="offset">了バッファ内で読み込みがはじまる位置</param>
		/// <param name="length">読み込む最大バイト数</param>
		/// <returns>読み込まれたバイト数、もうデータが無い場合は0</returns>
		public int Read(byte[] buffer, int offset, int length)
		{
			int cbRead;

			if (mStream == null)
			{
				if (mEndOfStreams)
				{
					return 0;
				}
				else
				{
					mStream = Init();
				}
			}

			cbRead = mStream.Read(buffer, offset, length);
			while (cbRead <= 0 && mStream != null)
			{
				mStream.Dispose();
				mStream = Next();
				if (mStream == null)
				{
					mEndOfStreams = true;
				}
				else
				{
					cbRead = mStream.Read(buffer, offset, length);
				}
			}
			return cbRead;
		}

		/// <summary>
		/// データの長さ
		/// </summary>
		/// <returns>データの長さ</returns>
		public abstract int GetLength();

		/// <summary>
		/// ストリームの初期化
		/// </summary>
		/// <returns>初期化済みストリーム</returns>
		protected abstract Stream Init();

		/// <summary>
		/// 次のメモリブロック
		/// </summary>
		/// <returns>次のメモリブロック</returns>
		protected abstract Stream Next();

		/// <summary>
		/// メモリブロックをリセットする
		/// </summary>
		public virtual void Reset()
		{
			mCancel = false;

			if (mStream != null)
			{
				mStream.Dispose();
				mStream = null;
			}
			mEndOfStreams = false;
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		public void Cancel()
		{
			mCancel = isCancellable();
		}

		/// <summary>
		/// キャンセルされているか
		/// </summary>
		/// <returns>キャンセルされているかどうか</returns>
		public bool IsCancelled()
		{
			return mCancel;
		}


		/// <summary>
		/// キャンセル可能かどうか
		/// </summary>
		/// <returns>キャンセル可能かどうか</returns>
		protected virtual bool isCancellable()
		{
			return true;
		}

		
		/// <summary>
		/// デストラクタ
		/// </summary>
		~BrPDLDataBlock()
		{
			if (mStream != null)
			{
				mStream.Dispose();
				mStream = null;
			}
		}

		private Stream mStream;
		private bool mEndOfStreams;
		private bool mCancel;
	}
}
