/*
 * Streams one printed page as up to three consecutive segments: start bytes, the page's data file
 * and end bytes. The base class's Read calls Init once and then Next each time the current segment
 * runs dry, so mState advances PageStart → PageData → PageEnd. If the data file cannot be opened,
 * the page stops there and no end bytes are sent. If the block was cancelled by the time the file
 * data is exhausted, the cancel end bytes, when given, replace the normal end bytes.
 */
using System;
using System.IO;
using System.Diagnostics;



namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// ページタイプ
	/// </summary>
	public class BrPDLDataBlockPage : BrPDLDataBlock
	{
		/// <summary>
		/// ファイルの情報
		/// </summary>
		public abstract class PDLFileInfo
		{
			/// <summary>
			/// Length feeds GetLength; Open is called once per pass through the page, again after
			/// each Reset.
			/// </summary>
			public abstract int Length { get; }
			public abstract Stream Open();
		}

		/// <summary>
		/// ページの進行ステータス
		/// </summary>
		private enum PageState
		{
			PageStart,
			PageData,
			PageEnd,
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pageStart"></param>
		/// <param name="pageEnd"></param>
		/// <param name="pageData"></param>
		/// <param name="cancelPageEnd"></param>
		public BrPDLDataBlockPage(byte[] pageStart, byte[] pageEnd, PDLFileInfo pageData, byte[] cancelPageEnd = null)
		{
			mPageStartData = pageStart;
			mPageEndData = pageEnd;
			mPageData = pageData;
			this.mState = PageState.PageStart;
			mCancelPageEnd = cancelPageEnd;
		}

		/// <summary>
		/// 複製コンストラクタ
		/// </summary>
		/// <param name="previous"></param>
		public BrPDLDataBlockPage(BrPDLDataBlockPage previous)
		{
			// The copy shares the same byte arrays and file info, but its state starts fresh, so
			// it can be read independently from the start.
			mPageStartData = previous.mPageStartData;
			mPageEndData = previous.mPageEndData;
			mPageData = previous.mPageData;
			this.mState = PageState.PageStart;
			mCancelPageEnd = previous.mCancelPageEnd;
		}

		/// <summary>
		/// データ長
		/// </summary>
		/// <returns>長さ</returns>
		public override int GetLength()
		{
			// The total counts the normal end bytes, never the cancel end bytes, and includes the
			// file length even if opening the file later fails. For example, 10 + 1000 + 5 gives
			// 1015.
			return mPageStartData.Length + mPageData.Length + mPageEndData.Length;
		}

		/// <summary>
		/// ストリームの初期化
		/// </summary>
		/// <returns>PageStart</returns>
		protected override Stream Init()
		{
			// The state is reset here because a Reset followed by a Read replays the page from its
			// first segment.
			this.mState = PageState.PageStart;
			return new MemoryStream(mPageStartData);
		}

		/// <summary>
		/// 次のストリーム データファイルを開けない場合は例外を無視してページを終了する
		/// </summary>
		/// <returns>次のストリーム</returns>
		protected override Stream Next()
		{
			if (mState == PageState.PageStart)
			{
				// The state advances before Open, so a failed Open does not leave the page stuck
				// at PageStart.
				mState = PageState.PageData;
				try
				{
					return mPageData.Open();
				}
				catch (Exception ex)
				{
					// Execution falls through to return null, which the base Read treats as the
					// end of this block, so the end bytes are also skipped.
					Debug.WriteLine("Catch exception: {0}", (object)ex.Message);
					//データ資産ファイルを開けれなかったのでページ資産は流さない
				}
			}
			else if (mState == PageState.PageData)
			{
				// Cancellation is checked at the point the file data has been fully read, not when
				// the page started.
				mState = PageState.PageEnd;
				// キャンセルジョブ生成
				if (IsCancelled() && mCancelPageEnd != null)
				{
					return new MemoryStream(mCancelPageEnd);
				}
				else
				{
					return new MemoryStream(mPageEndData);
				}
			}
			// After the end segment, or after a failed Open, there is nothing more for this pass.
			return null;
		}



		private byte[] mPageStartData;
		private byte[] mPageEndData;
		private PDLFileInfo mPageData;
		private PageState mState;
		private byte[] mCancelPageEnd;
	}
}
