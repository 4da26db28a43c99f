using Norvirex.DataControl;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DeployLib
{
    /// <summary>設定情報取得の実行時オプションを管理するクラス</summary>
    public class RetrieveOptions
    {
        /// <summary>取得対象デバイスに対するパスワード</summary>
        public String SourcePackagePassword { get; set; }

        /// <summary>取得クエリのファイル</summary>
        public String QueryFile { get; set; }

        /// <summary>出力先のファイル</summary>
        public String OutputFile { get; set; }

        /// <summary>取得する設定情報へのパスワード</summary>
        public String RetrievedPackagePassword { get; set; }

        /// <summary>通信パス</summary>
        public SettingCommunicationMode CommunicationMode { get; set; }

        /// <summary>DPKになっているかどうか</summary>
        public Norvirex.DataControl.BrDPKStatus DPKStatus { get; set; }

        /// <summary>セッションを管理するsessionID</summary>
        public String RetrieveID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>Retry待ち時間</summary>
        public Int64 WaitMsec { get; set; } = 5000;

        /// <summary>ログ情報を格納するロガー</summary>
        public SettingLogger Logger { get; set; } = SettingLogger.Instance;

        /// <summary>通信記録保存オブジェクト</summary>
        public SettingLogger.SessionRecorder Recorder { get; set; }

        /// <summary>スキーマリビジョン</summary>
        public SchemaDefinition.RevisionNumber SchemaRevision { get; set; } = SchemaDefinition.RevisionNumber.Unchecked;

        /// <summary>変換オプション</summary>
        public ConvertOptions ConvertOptions { get; set; } = new ConvertOptions();

        /// <summary>HTTPSを強制するかどうか</summary>
        public bool ForceHttps { get; set; }
    }

    /// <summary>設定情報取得の進捗状態を管理するクラス</summary>
    public class RetrieveProgress
    {
        public RetrieveProgress(RetrieveState state)
        {
            State = state;
        }

        /// <summary>状態</summary>
        public RetrieveState State { get; private set; }

        /// <summary>Retrieveの状態数を取得する</summary>
        /// <returns>状態数</returns>
        public static int GetTotalStateNumber()
        {
            return RetrieveProgress.RetrieveState.GetNames(typeof(RetrieveProgress.RetrieveState)).Length;
        }

        /// <summary>状態を表す定数</summary>
        public enum RetrieveState
        {
            Started, //開始
            Converting, //変換中
            Retrieving, //デバイスから取得中
            Finished, //完了
        }
    }

    /// <summary>設定情報取得の結果を管理するクラス</summary>
    public class RetrieveResult
    {
        /// <summary>結果を表す定数</summary>
        public enum ResultType
        {
            Done, //問題なく成功した
            DoneWithWarnings, //警告はありつつも取得成功した
            Error, //エラー中止
            Canceled, //キャンセル中止
        }

        /// <summary>取得したEDPKデータ</summary>
        public byte[] Content { get; set; }

        /// <summary>取得した結果</summary>
        public ResultType Result { get; private set; }

        /// <summary>エラー情報リスト</summary>
        public List<SettingErrorInfo> Errors { get; private set; }

        /// <summary>SettingDataに変換された取得内容</summary>
        public SettingData Setting;

        /// <summary>リクエストの際に指定されたオプション</summary>
        public RetrieveOptions RequestedOptions { get; set; }

        /// <summary>
        /// データを抽出するコンストラクタ
        /// </summary>
        public RetrieveResult(byte[] content, SettingData setting, ResultType result, List<SettingErrorInfo> errors, RetrieveOptions options)
        {
            Content = content;
            Setting = setting;
            Result = result;
            Errors = errors;
            RequestedOptions = options;
        }
    }
}
