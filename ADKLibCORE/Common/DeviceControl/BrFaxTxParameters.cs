using System.Collections.Generic;
using Norvirex.Common.Device;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// FAX ジョブのパラメータを定義するクラス
	/// </summary>
	public class BrFaxTxParameters
	{
		/// <summary>
		/// 送信先FAX番号のリスト
		/// </summary>
		public List<string> DialNumbers { get; set; }

		/// <summary>
		/// 送信者情報を本体設定から使用
		/// </summary>
		public bool StationIdHeaderByDevice { get; set; }

		/// <summary>
		/// FAX画像生成用パラメータ
		/// </summary>
		public BrFaxImageParameters ImageParameters { get; set; }

		/// <summary>
		/// FaxTxParameterのコンストラクタ。本体の送信設定を使用したFAXジョブを
		/// 作成するパラメータを生成(デフォルトパラメータ)
		/// </summary>
		/// <param name="dialNumbers">送信先FAX番号のリスト</param>
		public BrFaxTxParameters(List<string> dialNumbers) 
		{
			// The list is stored by reference, not copied, so changes the caller makes to it later
			// show here.
			this.DialNumbers = dialNumbers;
			// Defaults to the device's own sender information rather than a header supplied with
			// the job.
			this.StationIdHeaderByDevice = true;
			// Each instance gets its own image parameters, so changing one job's settings never
			// affects another's.
			this.ImageParameters = new BrFaxImageParameters();
		}

	}

	/// <summary>
	/// FAXのイメージデータ作成に使用するパラメータ定義クラス
	/// </summary>
	public class BrFaxImageParameters
	{
		/// <summary>
		/// FAXの2値化閾値
		/// </summary>
		public int BWThreshold { get; set; }

		/// <summary>
		/// FAX受信時の用紙サイズ
		/// </summary>
		public BrMediaSize PaperSize { get; set; }

		/// <summary>
		/// FAXの解像度
		/// </summary>
		public BrFaxResolution Quality { get; set; }

		/// <summary>
		/// FAXの拡大縮小
		/// </summary>
		public BrFaxScaling Scale { get; set; }

		/// <summary>
		/// FAX画像の原点
		/// </summary>
		public BrFaxOrigin Origin { get; set; }

		/// <summary>
		/// FAX画像の方向
		/// </summary>
		public BrPrintOrientation Orientation { get; set; }

		/// <summary>
		/// FAXパラメータのデフォルトコンストラクタ。デフォルトの
		/// FAXジョブ作成パラメータを生成する
		/// </summary>
		public BrFaxImageParameters() 
		{
			this.BWThreshold = 160;
			this.PaperSize = BrMediaSize.ISO_A4;
			this.Quality = BrFaxResolution.Fine;
			this.Scale = BrFaxScaling.FitToPaper;
			// A new origin per instance, so setting X or Y on one job's parameters leaves other
			// jobs at 0,0.
			this.Origin = new BrFaxOrigin();
			this.Orientation = BrPrintOrientation.AutoRotation;
		}

	}

	/// <summary>
	/// FAX画像の原点を定義するクラス
	/// </summary>
	public class BrFaxOrigin
	{
		/// <summary>
		/// X座標
		/// </summary>
		public int X { get; set; }

		/// <summary>
		/// Y座標
		/// </summary>
		public int Y { get; set; }
		/// <summary>
		/// FAXの原点デフォルトコンストラクタ。X,Y座標ともに0を原点とする
		/// </summary>
		public BrFaxOrigin() 
		{
			this.X = 0;
			this.Y = 0;
		}
	}
}
