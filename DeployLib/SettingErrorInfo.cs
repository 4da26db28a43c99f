using System;

namespace DeployLib
{
    public class SettingErrorInfo
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting or reordering one
        /// shifts the number of every later member wherever it is stored or compared as an integer.
        /// </summary>
        public enum ErrorType
        {
            /// <summary>
            /// 認証エラー
            /// </summary>
            AuthenticationError,

            /// <summary>
            /// ファイルが見つからない
            /// </summary>
            FileNotFound,

            /// <summary>
            /// 設定ファイルに誤りがある
            /// </summary>
            InvalidSettingFile,

            /// <summary>
            /// デバイスが無効
            /// </summary>
            InvalidDevice,

            /// <summary>
            /// パラメータが無効
            /// </summary>
            InvalidParameter,

            /// <summary>
            /// PJLへの変換失敗
            /// </summary>
            CannotConvertToPjl,

            /// <summary>
            /// 設定したいスロットがない
            /// </summary>
            TargetNotFound,

            /// <summary>
            /// 送信エラー
            /// </summary>
            TransferError,

            /// <summary>
            /// 受信エラー
            /// </summary>
            ReceiveError,

            /// <summary>
            /// PJLからネイティブ形式の変換に失敗
            /// </summary>
            CannotConvertFromPjl,

            /// <summary>
            /// 設定ファイル比較エラー
            /// </summary>
            ComparisonError,

            /// <summary>
            /// バージョン非対応エラー
            /// </summary>
            IncompatibleVersion,

            /// <summary>
            /// 内部エラー
            /// </summary>
            DeviceError,

            /// <summary>
            /// その他エラー
            /// </summary>
            Other
        };

        /// <summary>
        /// Neither argument is checked, so Message may be null or empty.
        /// </summary>
        public SettingErrorInfo(ErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        /// <summary>
        /// Private setters mean Type and Message are fixed once constructed.
        /// </summary>
        public ErrorType Type { get; private set; }
        public string Message { get; private set; }
    }
}
