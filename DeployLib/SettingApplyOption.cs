using System;

namespace DeployLib
{
    /// <summary>設定情報の適用時のオプションを管理するクラス</summary>
    public class ApplyOptions
    {
        /// <summary>検証をスキップするかどうか</summary>
        public Boolean SkipValidate { get; set; }

        /// <summary>デバイスでの適用結果検証を抑止するかどうか</summary>
        public Boolean SkipVerify { get; set; }

        /// <summary>PJLでの実行を強制するかどうか</summary>
        public Boolean ForcePjl { get; set; }

        /// <summary>Nativeでの実行を強制するかどうか</summary>
        public Boolean ForceNative { get; set; }
        
        /// <summary>セッションを管理するsessionID</summary>
        public String ApplyID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>Retry待ち時間</summary>
        public Int64 WaitMsec { get; set; } = 5000;

        /// <summary>読み込んだファイルのパスワード</summary>
        public String SourcePackagePassword { get; set; }

        /// <summary>変換オプション</summary>
        public ConvertOptions ConvertOptions { get; set; } = new ConvertOptions();

        /// <summary>読み込む追加設定</summary>
        public ExtraSettingProfile ExtraSetting { get; set; }
        
        /// <summary>ログ情報を格納するロガー</summary>
        public SettingLogger Logger { get; set; } = SettingLogger.Instance;

        /// <summary>通信記録保存オブジェクト</summary>
        public  SettingLogger.SessionRecorder Recorder { get; set; }
        
        /// <summary>HTTPSを強制するかどうか</summary>
        public bool ForceHttps { get; set; }

        /// <summary>入出力モード</summary>
        public SettingCommunicationMode CommunicationMode { get; set; }
    }
}
