namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// LPR/LPD制御プロトコルの基底クラス
	/// </summary>
	public abstract class BrLprCommand
	{
		/// <summary>
		/// コマンドの送信
		/// </summary>
		/// <returns>result</returns>
		internal abstract BrPrintState Send(IBrConnection connection);

		/// <summary>
		/// キャンセル
		/// </summary>
		internal abstract void Cancel();
	}
}
