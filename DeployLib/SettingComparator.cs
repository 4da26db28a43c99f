/*
 * Checks settings read back from a device against the settings that were sent, keyed by JSONPath.
 * CompareSettings walks the expected keys and skips read-only attribute paths, caller-listed
 * paths, paths BEManager says the device does not return, and paths marked NoVerify in the PJL
 * table. It records a Diff for every missing or differing value that remains. CheckValueDiff
 * decides whether two unequal objects really differ, after AdjustValuesIfNeeded normalises them by
 * the table's check type, and each Diff also becomes a ComparisonError appended to the caller's
 * error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

namespace DeployLib
{
    public class SettingComparator
    {
        #region Public functions

        /// <summary>
        /// 端末へ送信した設定値と、デバイスから受信した設定値の内容を比較します。
        /// </summary>
        /// <param name="expected">送信した設定値</param>
        /// <param name="actual">受信した設定値</param>
        /// <returns>終了ステータス</returns>
        public static CompareResult CompareSettings(Dictionary<string, Object> expected, Dictionary<string, Object> actual, List<PjlConversionTableItem> pjlTable, ref List<SettingErrorInfo> errors, List<string> noVerifyPaths = null)
        {
            CompareResult result = new CompareResult();

            foreach (string jsonPath in expected.Keys)
            {
                // Skip attributes that readonly
                if (jsonPath.StartsWith("$.attributes"))
                {
                    continue;
                }

                // Skipping settings user wanted
                if (noVerifyPaths != null && noVerifyPaths.Any(item => item == jsonPath))
                {
                    continue;
                }

                // Skip list values that don't return by OS
                if (BEManager.IsNoReturnProperty(jsonPath))
                {
                    continue;
                }

                // A path is skipped only when a table entry with exactly the same JSONPath,
                // matched ordinally and case-sensitively, is marked NoVerify.
                if (pjlTable.Any(e => String.Equals(jsonPath, e.JsonPath) && e.NoVerify))
                {
                    continue;
                }

                // 存在確認
                if (!actual.ContainsKey(jsonPath))
                {
                    object setting = null;
                    actual.TryGetValue(jsonPath, out setting);
                    if (setting == null)
                    {
                        // A null Actual is what CreateSettingErrorInfoFromDiff reports as none.
                        var diff = new CompareResult.Diff(jsonPath, expected[jsonPath], null);
                        result.Diffs.Add(diff);
                        result.AreIdentical = false;

                        // 全件文字列で比較しているので比較失敗分はエラーにする
                        errors.Add(CreateSettingErrorInfoFromDiff(diff));
                    }
                }
                else
                {
                    // VALUE確認
                    if (!object.Equals(expected[jsonPath], actual[jsonPath]))
                    {
                        // A null result means the values matched once they were normalised or
                        // compared by content.
                        var diff = CheckValueDiff(jsonPath, expected[jsonPath], actual[jsonPath], pjlTable);
                        if (diff != null)
                        {
                            result.Diffs.Add(diff);
                            result.AreIdentical = false;

                            // 全件文字列で比較しているので比較失敗分はエラーにする
                            errors.Add(CreateSettingErrorInfoFromDiff(diff));
                        }
                    }
                }


            }

            return result;
        }


        /// <summary>
        /// Returns null when the values match and a Diff otherwise. After normalisation, a string
        /// against a byte array is compared by decoding the bytes as UTF-8, so "ON" equals the
        /// bytes 0x4F 0x4E. Two byte arrays are compared element by element, and any other pair
        /// falls back to object.Equals.
        /// </summary>
        internal static CompareResult.Diff CheckValueDiff(string jsonPath, Object expected, Object actual, List<PjlConversionTableItem> pjlTable)
        {
            CompareResult.Diff diff = null;

            try
            {
                // Convert values to check types
                AdjustValuesIfNeeded(jsonPath, pjlTable, ref expected, ref actual);

                // 型が違う場 UTF8デコード
                if (expected is string && actual is byte[])
                {
                    string expectedStr = (string)expected;
                    string actualStr = Encoding.UTF8.GetString((byte[])actual);
                    if (!expectedStr.Equals(actualStr))
                    {
                        // The Diff keeps the decoded text, so the error message shows readable
                        // values rather than an array.
                        diff = new CompareResult.Diff(jsonPath, expected, actualStr);
                    }
                }
                else if (expected is byte[] && actual is string)
                {
                    string expectedStr = Encoding.UTF8.GetString((byte[])expected);
                    string actualStr = (string)actual;
                    if (!expectedStr.Equals(actualStr))
                    {
                        diff = new CompareResult.Diff(jsonPath, expectedStr, actual);
                    }
                }
                else if (expected is byte[] && actual is byte[]) // EEプロパティの場合
                {
                    if (!AreIdenticalByteArray((byte[])expected, (byte[])actual))
                    {
                        object expectedCopy = expected;
                        object actualCopy = actual;

                        // The match was already decided on the raw bytes; this conversion only
                        // changes what the Diff shows for paths BEManager flags.
                        if(BEManager.NeedConvert(jsonPath))
                        {
                            expectedCopy = BEManager.ConvertToInputData((byte[])expectedCopy);
                            actualCopy = BEManager.ConvertToInputData((byte[])actualCopy);

                        }
                        diff = new CompareResult.Diff(jsonPath, expectedCopy, actualCopy);
                    }
                }
                else if (!object.Equals(expected, actual))
                {
                    diff = new CompareResult.Diff(jsonPath, expected, actual);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Unexpected error occurred.");
                Console.WriteLine(e.Message);
                // Any exception counts as a difference. The values recorded are the ones
                // AdjustValuesIfNeeded had already rewritten through ref, if the failure came
                // after it.
                diff = new CompareResult.Diff(jsonPath, expected, actual);
            }

            return diff;
        }

        /// <summary>
        /// Looks up the first table entry with exactly this JSONPath and rewrites both values in
        /// place according to its check type. Paths without an entry, or with AsIs, are left
        /// untouched. Values that are not strings pass through, because as string yields null and
        /// neither branch changes them.
        /// </summary>
        private static void AdjustValuesIfNeeded(string jsonPath, List<PjlConversionTableItem> pjlTable, ref object expected, ref object actual)
        {
            PjlConversionTableItem.ValueCheckType checkType = PjlConversionTableItem.ValueCheckType.AsIs;

            // Get check type from PjlConversionTable
            foreach (var item in pjlTable)
            {
                if (string.Equals(jsonPath, item.JsonPath))
                {
                    checkType = item.CheckType;
                    break;
                }
            }

            // IP addresses are parsed and printed again in canonical form, so "FE80:0:0:0:0:0:0:1"
            // and "fe80::1" both become "fe80::1". A value that fails to parse stays as it was.
            if (checkType == PjlConversionTableItem.ValueCheckType.IPAddress)
            {
                IPAddress address;
                if (IPAddress.TryParse(expected as string, out address))
                {
                    expected = address.ToString();
                }

                if (IPAddress.TryParse(actual as string, out address))
                {
                    actual = address.ToString();
                }
            }
            else if (checkType == PjlConversionTableItem.ValueCheckType.NodeName)
            {
                // Node names are uppercased so the comparison ignores case; null and empty strings
                // are kept as they are.
                string expectedString = expected as string;
                if (!string.IsNullOrEmpty(expectedString))
                {
                    expected = expectedString.ToUpper();
                }

                string actualString = actual as string;
                if (!string.IsNullOrEmpty(actualString))
                {
                    actual = actualString.ToUpper();
                }
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// 二つの byte配列が同じ文字列かどうかを判定する関数.
        /// </summary>
        /// <param name="in1">byte配列</param>
        /// <param name="in2">byte配列</param>
        /// <returns>同じ文字列ならtrue、違うならfalse</returns>
        private static Boolean AreIdenticalByteArray(byte[] in1, byte[] in2)
        {
            // Both arrays are non-null here because the is byte[] checks passed. A length mismatch
            // returns before the byte loop.
            if (in1.Length != in2.Length) return false;

            for (int i = 0; i < in1.Length; i++)
            {
                if (in1[i] != in2[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// 比較結果クラスの差分情報から、入出力ツール用の設定表示バッファ情報を生成
        /// </summary>
        /// <param name="diff"></param>
        /// <returns></returns>
        private static SettingErrorInfo CreateSettingErrorInfoFromDiff(CompareResult.Diff diff)
        {
            // Actual is null both for a key the device lacks and for a key it returned with a null
            // value, and both read as none in the message.
            string message = null;
            if (diff.Actual == null)
            {
                // 端末にキーがない場合
                message = "comparison error: " + diff.JsonPath + ", the value in the setting file: " + diff.Expected + ",  the value in the device: none";
            }
            else
            {
                // キーはあるが設定値が異なる場合
                message = "comparison error: " + diff.JsonPath + ", the value in the setting file: " + diff.Expected + ",  the value in the device: " + diff.Actual;
            }

            return new SettingErrorInfo(SettingErrorInfo.ErrorType.ComparisonError, message);
        }

        #endregion
    }
}
