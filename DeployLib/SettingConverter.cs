/*
 * Defines the options and the abstract contract for turning setting data into device byte streams
 * and back. ConvertOptions carries the PJL and enum table text, the schema location and
 * output-format flags. A SettingConverter subclass builds the bytes to apply or request settings
 * and parses bytes acquired from the device. It also supplies an end check whose signature matches
 * the checkFunc parameter of SettingCommunicator.Retrieve.
 */
using System;
using System.Collections.Generic;

namespace DeployLib
{
    /// <summary>
    /// IgnorePjlError and ForDeviceWithRtc start as true; the other flags start false and the text
    /// options null until set.
    /// </summary>
    public class ConvertOptions
    {
        /// <summary>
        /// PJL取得設定表部品（JSONPath,PJL名のCSV）を読み込み可能な文字列の形で指定
        /// </summary>
        public string PjlTable { get; set; }

        /// <summary>
        /// 列挙型の変換用のテーブル（JSONPath,値=表示値のCSV）を読み込み可能な文字列の形で指定
        /// </summary>
        public string EnumTable { get; set; }

        /// <summary>
        /// JSONスキーマ部品（JSONPath,スキーマ情報のCSV）の格納先フォルダおよびファイルのパスを指定
        /// 格納先フォルダはフルパスで、JSONスキーマ部品ファイルは相対パス（$.attributes＞＞schema の記述と等しい設定方法）で指定
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// 常に PJL 形式で出力するか.
        /// </summary>
        public bool ForcePjl { get; set; }

        /// <summary>
        /// 常に NATIVE 形式で出力するか.
        /// </summary>
        public bool ForceNative { get; set; }

        /// <summary>
        /// PJLエラーを無視するか
        /// </summary>
        public bool IgnorePjlError { get; set; } = true;

        /// <summary>
        /// RTC付き端末向け変換テーブルで変換するかどうか.
        /// </summary>
        public bool ForDeviceWithRtc { get; set; } = true;
    }

    public abstract class SettingConverter
    {
        public enum CommandType
        {
            Get,
            Set,
            ReplyGet,
            ReplySet,
        }

        /// <summary>
        /// The reference is kept as given, so later changes to the same options object are seen by
        /// the converter.
        /// </summary>
        internal ConvertOptions ConvertOptions;
        public SettingConverter(ConvertOptions convertOptions)
        {
            ConvertOptions = convertOptions;
        }

        public abstract byte[] ConvertForApply(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors);

        public abstract byte[] ConvertForRetrieve(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors);

        /// <summary>
        /// password and dataType are optional; each subclass decides how it handles a null
        /// dataType.
        /// </summary>
        public abstract SettingData AnalyzeAcquiredData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, String password = null, SettingData.DataType? dataType = null);

        public abstract byte[] GetContentDataFromRetrievedData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null);

        /// <summary>
        /// 設定の取得時にストリームを正常に読み切れたかどうかを判定するFuncを返す
        /// </summary>
        /// <returns>ストリームを正常に読み切れたかどうかを判定するFunc</returns>
        public abstract Func<byte[], byte[], bool> ReadDataEndCheckFunc();

        /// <summary>
        /// デバイス管理者権限認証が必要な機種の場合にtrueを返す。デフォルトではfalse。
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAdministratorAuthenticationRequired()
        {
            return false;
        }

        /// <summary>
        /// Holds paths to leave out of verification, in the same form as the noVerifyPaths list
        /// CompareSettings accepts; starts empty.
        /// </summary>
        public List<string> NoVerifyPaths = new List<string>();

        internal DeviceProfile DeviceForDebug { get; set; } //**Debugging
    }
}
