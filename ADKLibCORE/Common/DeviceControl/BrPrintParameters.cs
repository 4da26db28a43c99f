/*
 * Holds the settings for one print job as public mutable fields and supplies defaults for each of
 * them. The copy constructor gives the copy its own resolution and custom scaling objects, so
 * changing those on the copy leaves the source alone, while the constraint object stays shared
 * between the two. BrPrintParametersConstraint is the extension point for adjusting parameters to
 * a print function; its default only returns an unchanged copy.
 */
using Norvirex.Common.Device;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// プリントジョブのパラメータを定義する
	/// </summary>
	public class BrPrintParameters
	{
		/// <summary>
		/// 用紙サイズ
		/// </summary>
		public BrMediaSize paperSize;

		/// <summary>
		/// 用紙タイプ
		/// </summary>
		public BrPrintMediaType mediaType;

		/// <summary>
		/// 両面印刷
		/// </summary>
		public BrDuplex duplex;

		/// <summary>
		/// カラー印刷モード
		/// </summary>
		public BrColorProcessing color;

		/// <summary>
		/// 用紙の向き
		/// </summary>
		public BrPrintOrientation orientation;

		/// <summary>
		/// 拡大縮小設定
		/// </summary>
		public BrPrintScale scale;

		/// <summary>
		/// 画質設定
		/// </summary>
		public BrPrintOutputQuality quality;

		/// <summary>
		/// 解像度設定
		/// </summary>
		public BrResolution resolution;

		/// <summary>
		/// マージン設定
		/// </summary>
		public BrPrintMargin margin;

		/// <summary>
		/// 印刷するコンテンツの形式
		/// </summary>
		public BrContentType printContent;

		/// <summary>
		/// 印刷部数
		/// </summary>
		public int copyCount;

		/// <summary>
		/// 部単位印刷設定
		/// </summary>
		public BrPrintCollate collate;

		/// <summary>
		/// 色調整設定
		/// </summary>
		public BrPrintColorMatching colorMatching;

		/// <summary>
		/// 拡大縮小率設定
		/// </summary>
		public BrPrintCustomScaling customScaling;

		/// <summary>
		/// 面付け印刷設定
		/// </summary>
		public BrPrintLayout layout;

		/// <summary>
		/// 面付け印刷の方向
		/// </summary>
		public BrPrintLayoutDirection layoutDirection;
		
		/// <summary>
		/// 印刷機能によって制約するデフォルトパラメータがあるかどうか
		/// </summary>
		public BrPrintParametersConstraint constraint;
		
		/// <summary>
		/// 印刷時の用紙の向き(印刷版の対象か、オプションの背表紙を除き用紙全体どちらか)
		/// </summary>
		public BrPrintOrientation pageOrientation;

		/// <summary>
		/// デフォルトのプリントパラメータを作成する
		/// </summary>
		public BrPrintParameters() 
		{
			// The defaults are A4 plain paper, simplex, full color, 300x300, one copy, no
			// collation and a 1-in-1 layout, with automatic rotation for both orientations.
			this.paperSize = BrMediaSize.ISO_A4;
			this.mediaType = BrPrintMediaType.Plain;
			this.duplex = BrDuplex.Simplex;
			this.color = BrColorProcessing.FullColor;
			this.orientation = BrPrintOrientation.AutoRotation;
			this.scale = BrPrintScale.NoScaling;
			this.quality = BrPrintOutputQuality.Document;
			// Each instance gets its own resolution object, so two defaulted parameter sets never
			// share one.
			this.resolution = new BrResolution(300, 300);
			this.margin = BrPrintMargin.Normal;
			this.printContent = BrContentType.JPEG;
			this.copyCount = 1;
			this.collate = BrPrintCollate.OFF;
			this.colorMatching = BrPrintColorMatching.ContentOriginal;
			this.customScaling = new BrPrintCustomScaling();
			this.layout = BrPrintLayout.L_1in1;
			this.layoutDirection = BrPrintLayoutDirection.RightThenBottom;
			// Null means no constraint applies to this job.
			this.constraint = null;
			this.pageOrientation = BrPrintOrientation.AutoRotation;
		}

		/// <summary>
		/// コピーコンストラクタ 印刷パラメータの複製
		/// </summary>
		/// <param name="param"></param>
		public BrPrintParameters(BrPrintParameters param)
		{
			// A null param throws NullReferenceException on this first access.
			this.paperSize = param.paperSize;
			this.mediaType = param.mediaType;
			this.duplex = param.duplex;
			this.color = param.color;
			this.orientation = param.orientation;
			this.scale = param.scale;
			this.quality = param.quality;
			// Resolution and custom scaling are rebuilt from their values, so edits to the copy's
			// objects do not reach the source; a null in the source stays null.
			this.resolution = param.resolution != null ? 
				new BrResolution(param.resolution.Width, param.resolution.Height) : null;
			this.margin = param.margin;
			this.printContent = param.printContent;
			this.copyCount = param.copyCount;
			this.collate = param.collate;
			this.colorMatching = param.colorMatching;
			this.customScaling = param.customScaling != null ?
				new BrPrintCustomScaling(param.customScaling.ScaleX, param.customScaling.ScaleY, param.customScaling.HAlignment, param.customScaling.VAlignment) : null;
			this.layout = param.layout;
			this.layoutDirection = param.layoutDirection;
			// The constraint is copied by reference, so both instances point to the same
			// constraint object.
			this.constraint = param.constraint;
			this.pageOrientation = param.pageOrientation;
		}

		/// <summary>
		/// 印刷機能によって制約するデフォルトパラメータとその判定関数を提供する
		/// </summary>
		public class BrPrintParametersConstraint
		{
			/// <summary>
			/// The default returns an independent, unchanged copy, so callers can modify the result
			/// without touching the input; subclasses override this to change the defaults for a
			/// particular print function.
			/// </summary>
			public virtual BrPrintParameters ApplyConstraint(BrPrintParameters param)
			{
				return new BrPrintParameters(param);
			}
		}
	}
}
