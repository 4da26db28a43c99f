/*
 * Checks a firmware binary and sends it to the device held in the DeviceProfile given at
 * construction. SendFirm first confirms that the file exists. CheckAvailableFirmwareBinary then
 * reads the file head, GetFirmBinaryDataName extracts the text between "DATA=" and the next NUL,
 * and that text is compared case-insensitively with the keys that GetSupportedFirmList gathers
 * from the settings. Only a matching file is handed to DeployLib's SettingSendController, and its
 * result is mapped onto FirmUpdateError.
 */
using DeployLib;
using LocalFirmUpdateTool.Core.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LocalFirmUpdateTool.Core.FirmUpdate
{
    public class FirmUpdateService
    {
        private DeviceProfile deviceProfile;

        /// <summary>
        /// Failure reason paired with the success flag: None goes only with success, while Other
        /// covers a missing file, a DeployLib error and any unlisted result.
        /// </summary>
        public enum FirmUpdateError
        {
            None,

            UnsupportedFile,

            Canceled,

            Other
        }

        public FirmUpdateService(DeviceProfile deviceProfile)
        {
            this.deviceProfile = deviceProfile ?? throw new ArgumentNullException(nameof(deviceProfile), $"{nameof(deviceProfile)} must not be null.");
        }

        /// <summary>
        /// ファームウェア送信処理.
        /// </summary>
        public async Task<(bool isSuccess, FirmUpdateError firmUpdateError)> SendFirm(string filePath, SettingManager settingManager, Action<SendProgress> sendProgressCallback, System.Threading.CancellationToken cancellationToken)
        {
            if (!File.Exists(filePath))
            {
                return (false, FirmUpdateError.Other);
            }

            var check = await CheckAvailableFirmwareBinary(filePath, settingManager);
            if (!check.isAvailable)
            {
                return (false, FirmUpdateError.UnsupportedFile);
            }

            // その他の引数はDeployLibデフォルトでOK
            var sendOption = new DeployLib.SendOptions();

            // The progress callback and cancellation token go straight to DeployLib, so reporting
            // progress and stopping the send happen there.
            var task = new DeployLib.SettingSendController(this.deviceProfile, filePath, sendOption).Execute(sendProgressCallback, cancellationToken);

            var result = await task;

            switch (result.Result)
            {
                case SendResult.ResultType.Done: return (true, FirmUpdateError.None);
                case SendResult.ResultType.Canceled: return (false, FirmUpdateError.Canceled);
                // Error falls through to default, so both it and any unlisted result type return
                // Other.
                case SendResult.ResultType.Error: 
                default: return (false, FirmUpdateError.Other);
            }
        }

        /// <summary>
        /// ファームウェア更新が可能かを調べるメソッド.
        /// </summary>
        public async Task<bool> ConfirmFirmUpdatable()
        {
            if (this.deviceProfile == null) return false;

            var fws = await this.deviceProfile.CheckFirmwareInformation();

            // ファームウェア情報がゼロ（nullと空文字）ならば、更新不可.
            return !string.IsNullOrEmpty(fws);
        }

        /// <summary>
        /// ファームウェアバイナリファイル先頭256バイトを読み込み、ファームウェアのファイルとして問題ないかをチェックするメソッド.
        /// </summary>
        public static async Task<(bool isAvailable, FirmBinaryType firmbinaryType)> CheckAvailableFirmwareBinary(string filePath, SettingManager settingManager)
        {
            var isAvailable = false;
            var firmType = FirmBinaryType.Undefined;

            // The blocking read and match run on a thread-pool thread, and the two locals are read
            // only after the await completes.
            await Task.Run(() =>
            {
                using (var fileStream = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    try
                    {
                        // A file shorter than 256 bytes leaves the rest of the buffer zero, and
                        // the NUL search then treats those zeros as a terminator.
                        var buf = new byte[256];

                        // ファイル先頭256バイトを配列へ読込
                        fileStream.Read(buf, 0, buf.Length);

                        // 先頭256バイトよりDATA=の値を抜き取る
                        var firmDataName = GetFirmBinaryDataName(buf);

                        // GetFirmBinaryDataNameメソッドで得た値が、settings設定ファイルのFirmwareBinaryKeyと一致すれば、対応ファームウェアバイナリという対応関係.
                        var equalFirmDataBinaryKeyFirmList = GetSupportedFirmList(settingManager).FirstOrDefault(_ => string.Equals(_.firmName, firmDataName, StringComparison.OrdinalIgnoreCase));
                        // FirstOrDefault on tuples returns (null, Undefined) when nothing matches,
                        // so an empty name means no match; this also rejects a null header name
                        // that equals a null key. When keys repeat, the first one in settings
                        // order wins. For example, header name "abc" and key "ABC" with
                        // BinaryTypeStr "Main" give (true, Main).
                        if (!string.IsNullOrEmpty(equalFirmDataBinaryKeyFirmList.firmName))
                        {
                            isAvailable = true;
                            firmType = equalFirmDataBinaryKeyFirmList.binaryType;
                        }

                    }
                    catch
                    {
                        // Any exception while extracting the name or building the list leaves the
                        // result at (false, Undefined).
                        return;
                    }
                }
            });

            return (isAvailable, firmType);
        }

        /// <summary>
        /// Example: "X;DATA=abc\0..." gives iStart 2 and iEnd 3, so the name is "abc". A missing
        /// marker returns null. When no NUL follows the marker, Substring(0, -1) throws and the
        /// empty catch also leaves the name null.
        /// </summary>
        internal static string GetFirmBinaryDataName(byte[] bs)
        {
            string name = null;

            try
            {
                // bs.ToString()メソッドは、配列の型名を表示するだけ.
                // 置換をここで入れても正しい文字列取得結果とはならないため、バイト配列のまま処理を行う.
                // 置換の判定条件として、byteまたはstringへの型変換が必要。
                // encodingをUTF-8へ変更することで、検出可能になる。
                var headText = Encoding.UTF8.GetString(bs);

                var sta = "DATA=";
                var iStart = headText.IndexOf(sta);
                if (iStart < 0) return name;
                var afterStart = headText.Substring(iStart + sta.Length);

                var en = "\0";
                var iEnd = afterStart.IndexOf(en, StringComparison.Ordinal);
                name = afterStart.Substring(0, iEnd);
            }
            catch
            {

            }

            return name;
        }

        internal static List<(string firmName, FirmBinaryType binaryType)> GetSupportedFirmList(SettingManager settingManager)
        {
            var retList = new List<(string firmName, FirmBinaryType binaryType)>();

            foreach (var firmwareInfoList in settingManager.SettingFileData.SupportDeviceInfoList.Select(_ => _.FirmwareInfoList))
            {
                foreach (var firmwareInfo in firmwareInfoList)
                {
                    // Enum.TryParse is case-sensitive here and also accepts numeric text, so
                    // "main" gives Undefined while "1" gives Main; the entry is listed either way.
                    if (!Enum.TryParse(firmwareInfo.BinaryTypeStr, out FirmBinaryType firmType)) firmType = FirmBinaryType.Undefined;

                    retList.Add((firmwareInfo.FirmwareBinaryKey, firmType));
                }
            }

            return retList;
        }
    }

    public enum FirmBinaryType
    {
        Undefined,

        Main,

        Sub1,
    }
}
