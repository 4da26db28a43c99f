using System.IO;



namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// ジャンクの取消命令
	/// </summary>
	public class BrPDLDataBlockCancel : BrPDLDataBlock
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">取消のデータ</param>
		/// <param name="needCancellableCheck">キャンセルできるかのチェックが必要かどうか</param>
		public BrPDLDataBlockCancel(byte[] data, bool needCancellableCheck = false)
		{
			mCancelData = data;
			mNeedCheckCancellable = needCancellableCheck;
		}

		/// <summary>
		/// データ長
		/// </summary>
		/// <returns>データ長</returns>
		public override int GetLength()
		{
			return mCancelData.Length;
		}

		/// <summary>
		/// ストリームの初期化
		/// </summary>
		/// <returns>初期化済みストリーム</returns>
		protected override Stream Init()
		{
			// MemoryStream wraps the caller's array without copying it, so later edits to that
			// array show through the stream. A null array makes this throw.
			return new MemoryStream(mCancelData);
		}

		/// <summary>
		/// 次のメモリブロック
		/// </summary>
		/// <returns>nullを返す</returns>
		protected override Stream Next()
		{
			return null;
		}

		/// <summary>
		/// キャンセルできるかどうかのチェックが必要かどうか
		/// </summary>
		/// <returns>キャンセルできるかどうかのチェックが必要かどうか</returns>
		public bool IsCancellableAnytime()
		{
			// Inverts the stored flag. The constructor default of false means this returns true.
			return !mNeedCheckCancellable;
		}

		private bool mNeedCheckCancellable;
		private byte[] mCancelData;
	}
}
