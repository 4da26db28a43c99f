/*
 * Checks a setting JSON file against a JSON schema with NJsonSchema. Both IsValid overloads
 * resolve the schema path for the device's schema version and require both files to exist. They
 * then load the JSON, strip null-valued entries and any objects left empty, and validate what
 * remains. The first overload only prints problems to the console and returns a bool. The second
 * also drops the date_time entry and turns each validation error into an InvalidSettingFile entry.
 * For V1 schemas it removes empty-string values that fail an enumeration from settingData.Settings
 * instead of reporting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

using Newtonsoft.Json.Linq;
using NJsonSchema; using NJsonSchema.Validation;

namespace DeployLib
{
    public class SettingInputValidator
    {
        /// <summary>
        /// JSONファイルのスキーマ検証
        /// </summary>
        /// <param name="settingData"> 検証対象の設定データ</param>
        /// <param name="schemaFile"> スキーマ設定ファイル</param>
        /// <returns>検証結果 true:正常、false:異常</returns>
        public static bool IsValid(SettingData settingData, string schemaFile)
        {
            // The schemaFile argument is replaced by the resolved path before any check.
            // settingData.DeviceForDebug must be set, because its schema version picks the file.
            schemaFile = SettingUtils.GetSchemaPath(schemaFile, (SchemaDefinition.RevisionNumber)settingData.DeviceForDebug.JsonSchemaVersion, null);

            // パスの指定を検証
            string jsonfile = settingData.SettingJsonPath ?? settingData.SettingFilePath;
            // The JSON path comes from SettingJsonPath, falling back to SettingFilePath when that
            // is null.
            if (!File.Exists(jsonfile))
            {
                Console.WriteLine("File does not exist: " + jsonfile);
                return false;

            }
            if (!File.Exists(schemaFile))
            {
                Console.WriteLine("File does not exist: " + schemaFile);
                return false;

            }

            // 検証処理
            try
            {
                // JSONスキーマをパース
                JsonSchema sch = JsonSchema.FromJsonAsync(File.ReadAllText(schemaFile, Encoding.UTF8)).GetAwaiter().GetResult();

                // JSONファイルを読み込み
                JObject obj = JObject.Parse(File.ReadAllText(jsonfile, Encoding.UTF8));

                // 値がnullのオブジェクトは削除
                RemoveNullValueObjects(obj);

                // 検証実行
                return sch.Validate(obj).Count == 0;
            }
            catch (Exception ex)
            {
                // スキーマの読み込み失敗、ファイルの読み込み失敗時のエラー
                Console.WriteLine(ex.StackTrace);
                // Any parse or read failure makes the file count as invalid; only the stack trace
                // is printed.
                return false;
            }
        }

        /// <summary>
        /// Runs the same checks as the first overload, but problems go into errors. The result is
        /// errors.Count == 0, so entries already in the list when this is called make it return
        /// false even if the file validates.
        /// </summary>
        public static bool IsValid(SettingData settingData, string schemaFile, ref List<SettingErrorInfo> errors)
        {
            schemaFile = SettingUtils.GetSchemaPath(schemaFile, (SchemaDefinition.RevisionNumber)settingData.DeviceForDebug.JsonSchemaVersion, null);

            // パスの指定を検証
            string jsonfile = settingData.SettingJsonPath ?? settingData.SettingFilePath;
            if (!File.Exists(jsonfile))
            {
                // For a missing file the error message is just the path.
                var errorInfo = new SettingErrorInfo( SettingErrorInfo.ErrorType.FileNotFound, jsonfile );
                errors.Add( errorInfo );
                return false;
            }
            if (!File.Exists(schemaFile))
            {
                var errorInfo = new SettingErrorInfo( SettingErrorInfo.ErrorType.FileNotFound, schemaFile );
                errors.Add( errorInfo );
                return false;
            }

            // 検証処理
            try
            {
                // JSONスキーマをパース
                JsonSchema sch = JsonSchema.FromJsonAsync(File.ReadAllText(schemaFile, Encoding.UTF8)).GetAwaiter().GetResult();

                // JSONファイルを読み込み
                JObject obj = JObject.Parse(File.ReadAllText(jsonfile, Encoding.UTF8));

                // 値がnullのオブジェクトは削除
                RemoveNullValueObjects(obj);

                // 日時設定のオブジェクトは削除
                RemoveDateTimeObjects(obj);

                // 検証実行
                ICollection<ValidationError> errorMessages = sch.Validate(obj);
                // Collects Settings keys to drop; they are removed only after every error has been
                // examined.
                List<string> removeFromSetting = new List<string>();
                foreach (var error in errorMessages)
                {
                    object settingValue;
                    // The key is formed by dropping the first two characters of the error path and
                    // prefixing $. settingValue stays null when Settings has no such key, and the
                    // error is then reported.
                    settingData.Settings.TryGetValue("$." + error.Path.Substring(2), out settingValue);
                    // An empty string that fails an enumeration is forgiven only under schema V1:
                    // the key is queued for removal and no error is added. Under other versions,
                    // or for any other kind of error, it is reported.
                    if (ValidationErrorKind.NotInEnumeration.Equals(error.Kind) && settingValue != null && "".Equals(settingValue.ToString()))
                    {
                        if ((SchemaDefinition.RevisionNumber)settingData.DeviceForDebug.JsonSchemaVersion == SchemaDefinition.RevisionNumber.V1)
                        {
                            removeFromSetting.Add("$." + error.Path.Substring(2));
                            continue; //Skip Empty Value without generating error if setting of version 1 is detect.
                        }
                    }
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, error.ToString()));
                }

                // remove empty value
                foreach (var path in removeFromSetting)
                {
                    // This changes the caller's SettingData, so the emptied V1 values are gone
                    // from Settings after validation.
                    settingData.Settings.Remove(path);
                }
                return errors.Count == 0;
            }
            catch (Exception ex)
            {
                // スキーマの読み込み失敗、ファイルの読み込み失敗時のエラー
                var errorInfo = new SettingErrorInfo( SettingErrorInfo.ErrorType.InvalidSettingFile, ex.Message );
                // Only the exception message is kept.
                errors.Add( errorInfo );
                return false;
            }
        }

        /// <summary>
        /// JSONファイルを解析しtypeが"null"のアトリビュートを削除する
        /// </summary>
        /// <param name="obj">JSONファイルの内容のデータ/param>
        private static void RemoveNullValueObjects(JToken obj)
        {
            // JSONPathの全取得
            var jsonPath = new List<string>();
            // Every path is listed up front and then looked up one by one, so a path under a node
            // already removed yields null and is skipped. A null property value removes the
            // property. A null inside an array removes the property that holds the array, so the
            // whole array goes.
            jsonPath = SettingUtils.DumpJsonPath(jsonPath, obj);

            foreach (var i in jsonPath)
            {
                // 値がnullの場合のみ（Newtonsoftのパース結果に依存）
                var targetNode = obj.SelectToken(i);
                if (targetNode != null)
                {
                    if (targetNode.Type == JTokenType.Null)
                    {
                        if (targetNode.Parent.Type == JTokenType.Property)
                        {
                            targetNode.Parent.Remove();
                        }
                        else if (targetNode.Parent.Type == JTokenType.Array)
                        {
                            targetNode.Parent.Parent.Remove();
                        }
                    }
                }
            }

            // 空になったオブジェクトも削除
            TrimEmptyObjectsRecursively(obj);
        }


        /// <summary>
        /// Remove $.settings.administrator.date_and_time.date_time property from setting file because it has no schema
        /// </summary>
        /// <param name="obj"></param>
        private static void RemoveDateTimeObjects(JToken obj)
        {

            // SelectToken returns null when the path is absent, so files without date_time are
            // left as they are. Otherwise Parent is the property, and removing it drops the key.
            JToken targetNode = obj.SelectToken("$.settings.administrator.date_and_time.date_time");
            if (targetNode != null)
            {
                targetNode.Parent.Remove();
            }



        }

        /// <summary>
        /// JSONファイルを解析し、空のオブジェクトを削除する
        /// </summary>
        /// <param name="obj">JSONファイルの内容のデータ/param>
        private static Boolean TrimEmptyObjects(JToken obj)
        {
            // Makes one pass over the paths listed before trimming. An empty object removes its
            // property, or the whole array property when the object sits in an array. Returns true
            // only when the path count did not change, meaning nothing was removed.
            List<String> beforeTrimming = new List<string>();
            beforeTrimming = SettingUtils.DumpJsonPath(beforeTrimming, obj);

            foreach (var i in beforeTrimming)
            {
                var targetNode = obj.SelectToken(i);
                if (targetNode != null)
                {
                    if (targetNode.Type == JTokenType.Object)
                    {
                        if (((JObject)targetNode).Count == 0)
                        {
                            if (targetNode.Parent.Type == JTokenType.Array)
                            {
                                targetNode.Parent.Parent.Remove();
                            }
                            else
                            {
                                targetNode.Parent.Remove();
                            }
                        }
                    }
                }
            }

            // トリミング結果を確認
            var afterTrimming = new List<string>();
            afterTrimming = SettingUtils.DumpJsonPath(afterTrimming, obj);
            if (beforeTrimming.Count != afterTrimming.Count) return false;
            return true;
        }

        /// <summary>
        /// One pass can empty a parent it already visited: in {"a":{"b":{}}} removing b can leave a
        /// empty, so another pass removes a and a final pass that removes nothing ends the loop.
        /// The loop stops because every pass that returns false removed at least one path.
        /// </summary>
        private static void TrimEmptyObjectsRecursively(JToken obj)
        {
            while (!TrimEmptyObjects(obj)) ;
        }
    }
}
