using System.IO;



namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// ジャンクデータ送信
	/// </summary>
	public class BrPDLDataBlockJob : BrPDLDataBlock
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">データ</param>
		public BrPDLDataBlockJob(byte[] data, bool cancellable = true)
		{
			mJobData = data;
			mCancellable = cancellable;
		}

		/// <summary>
		/// データ長
		/// </summary>
		/// <returns>データ長</returns>
		public override int GetLength()
		{
			return mJobData.Length;
		}

		/// <summary>
		/// ストリームの初期化
		/// </summary>
		/// <returns>初期化されたストリーム</returns>
		protected override Stream Init()
		{
			// The stream wraps the caller's array directly. A null array throws here, and
			// GetLength fails on it too.
			return new MemoryStream(mJobData);
		}

		/// <summary>
		/// 次のブロック
		/// </summary>
		/// <returns>無し</returns>
		protected override Stream Next()
		{
			return null;
		}

		/// <summary>
		/// キャンセル可能か
		/// </summary>
		/// <returns>可能</returns>
		protected override bool isCancellable()
		{
			// True unless the constructor was given false.
			return mCancellable;
		}

		private byte[] mJobData;
		private bool mCancellable;
	}
}
