using System.Collections.Generic;

namespace DeployLib
{
    /// <summary>設定情報適用の結果を管理するクラス</summary>
    public class ApplyResult
    {
        /// <summary>結果を表す定数</summary>
        public enum ResultType
        {
            Done,                //問題なく成功した
            DoneWithWarnings,    //警告はありつつも取得成功した
            Error,               //エラー
            Canceled,            //キャンセル中止
        }

        /// <summary>適用の結果</summary>
        public ResultType Result { get; private set; }


        /// <summary>エラー情報リスト</summary>
        public List<SettingErrorInfo> Errors { get; private set; }

        /// <summary>リクエストの際に指定されたオプション</summary>
        public ApplyOptions RequestedOptions { get; set; }

        /// <summary>
        /// 結果を保持するCtor
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errors"></param>
        /// <param name="options"></param>
        public ApplyResult(ResultType result, List<SettingErrorInfo> errors, ApplyOptions options)
        {
            Result = result;
            Errors = errors;
            RequestedOptions = options;
        }
    }
}
