namespace DeployLib
{
    /// <summary>設定情報適用の進捗状態</summary>
    public class ApplyProgress
    {
        public ApplyProgress(ApplyState state)
        {
            this.State = state;
        }

        /// <summary>状態を表す定数</summary>
        public enum ApplyState
        {
            Started,
            Validating,
            Converting,
            Transmitting,
            Applying,
            Comparing,
            Finished,
        }

        /// <summary>状態</summary>
        public ApplyState State { get; private set; }

        /// <summary>Applyの状態数を取得する</summary>
        /// <returns>状態数</returns>
        public static int GetTotalStateNumber()
        {
            return ApplyState.GetNames(typeof(ApplyState)).Length;
        }
    }
}
