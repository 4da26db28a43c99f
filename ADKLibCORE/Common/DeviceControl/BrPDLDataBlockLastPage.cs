using System.IO;



namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// ラストページ
	/// </summary>
	public class BrPDLDataBlockLastPage : BrPDLDataBlock
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">ラストページのデータ</param>
		public BrPDLDataBlockLastPage(byte[] data)
		{
			mLastPage = data;
		}

		/// <summary>
		/// データ長
		/// </summary>
		/// <returns>データ長</returns>
		public override int GetLength()
		{
			return mLastPage.Length;
		}

		/// <summary>
		/// ストリームの初期化
		/// </summary>
		/// <returns>初期化済みストリーム</returns>
		protected override Stream Init()
		{
			// Wraps the array without copying it, so the array must not change while the stream is
			// read.
			return new MemoryStream(mLastPage);
		}

		/// <summary>
		/// 次のブロックがあるかどうか
		/// </summary>
		/// <returns></returns>
		protected override Stream Next()
		{
			return null;
		}

		private byte[] mLastPage;
	}
}
