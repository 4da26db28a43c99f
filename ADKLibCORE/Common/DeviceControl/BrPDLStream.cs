/*
 * Presents a list of data blocks as one read stream, moving to the next block whenever the current
 * one returns no data. A separate cancel block is watched on every Read. When it is cancelled,
 * output either switches to the cancel block at once or waits until the current block drains,
 * depending on the cancel block's setting. Reset rewinds to the first block and clears every
 * block's cancel flag.
 */
using System;
using System.Collections.Generic;



namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// 印刷用メモリ群
	/// </summary>
	public class BrPDLStream : IBrReadStream
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">データ群</param>
		/// <param name="cancelBlock">キャンセルするデータ</param>
		public BrPDLStream(List<BrPDLDataBlock> data, BrPDLDataBlockCancel cancelBlock)
		{
			mData = data;
			mCancelBlock = cancelBlock;
			// The list must hold at least one block, because Reset reads mData[0] and throws on an
			// empty list.
			Reset();
		}

		/// <summary>
		/// データの全長を取得
		/// </summary>
		/// <returns>データの全長</returns>
		public int GetLength()
		{
			// The cancel block is not counted, since it is sent only on cancellation.
			int ret = 0;
			foreach (var block in mData)
			{
				ret += block.GetLength();
			}

			return ret;
		}

		/// <summary>
		/// データの読み込み
		/// </summary>
		/// <param name="buffer">バッファ</param>
		/// <param name="offset">了バッファ内で読み込みがはじまる位置</param>
		/// <param name="length">読み込む最大バイト数</param>
		/// <returns>読み込まれたバイト数、もうデータが無い場合は0</returns>
		public int Read(byte[] buffer, int offset, int length)
		{
			// If the cancel block may interrupt at any time, every read from then on comes from it
			// alone. Otherwise the current block is only flagged, and its own isCancellable
			// decides whether the flag takes effect.
			if (mCancelBlock != null && mCancelBlock.IsCancelled())
			{
				if (mCancelBlock.IsCancellableAnytime())
				{
					return mCancelBlock.Read(buffer, offset, length);
				}
				else
				{
					mCurrentBlock.Cancel();
				}
			}

			int ret = mCurrentBlock.Read(buffer, offset, length);

			// A cancel block that is exhausted returns its count directly, so reads do not cycle
			// back to it forever.
			if (ret <= 0)
			{
				//取消ジョブは無限ループを避ける
				if (mCurrentBlock == mCancelBlock)
				{
					return ret;
				}
				else if (mCurrentBlock.IsCancelled())
				{
					//ここに処理が入るのは印刷中キャンセルで0バイトリードになる条件を踏んだ場合のみ
					
					
					mCurrentBlock = mCancelBlock;
					// Once a cancelled block has drained, the cancel block's bytes follow it and
					// the remaining blocks are never sent.
					ret = mCurrentBlock.Read(buffer, offset, length);
					return ret;
				}

				// Only one block is advanced per call; past the last block the non-positive count
				// is returned as end of data.
				mIndex++;
				if (mIndex < mData.Count)
				{
					mCurrentBlock = mData[mIndex];
					ret = mCurrentBlock.Read(buffer, offset, length);
				}
			}
			return ret;
		}

		/// <summary>
		/// データをリセット
		/// </summary>
		public void Reset()
		{
			mIndex = 0;
			mCurrentBlock = mData[mIndex];
			// Resetting the cancel block clears its flag, so a replay after Reset starts
			// uncancelled.
			mCancelBlock?.Reset();
			foreach (var block in mData)
			{
				if (block != null)
				{
					block.Reset();
				}
			}
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		public void Cancel()
		{
			// Only the cancel block is flagged here; the effect appears on the next Read.
			if (mCancelBlock != null)
			{
				mCancelBlock.Cancel();
			}
		}

		private List<BrPDLDataBlock> mData;
		private BrPDLDataBlockCancel mCancelBlock;
		private BrPDLDataBlock mCurrentBlock;
		private int mIndex;
	}
}
