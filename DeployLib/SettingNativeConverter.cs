/*
 * Turns setting data into the byte payloads sent to a device over two ports, and turns the
 * device's replies back into setting data. For the print port, outgoing content is wrapped in a
 * SettingNativeConvertHelper.PJLWrapper that carries archive, encryption, command and reboot
 * flags. Incoming print-port replies are unwrapped from the same wrapper, and its error code is
 * mapped onto SettingErrorInfo entries. For the Phoenix setting port, the content bytes are sent
 * and received bare, so the caller must supply the data type to rebuild a SettingData. Both
 * outbound paths first rewrite the JSON files in place, then send the file as-is, a decrypted copy
 * or a newly encrypted package, depending on which passwords are set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DeployLib
{
    /// <summary>
    /// Every public override branches first on the communication port. Only PrintPort and
    /// PhoenixSettingPort are handled, and any other port throws NotSupportedException.
    /// </summary>
    public class SettingNativeConverter : SettingConverter
    {
        public SettingNativeConverter(ConvertOptions convertOptions) : base(convertOptions)
        {
            // The options go to the base constructor and are also assigned to ConvertOptions here,
            // so the property holds the instance passed in.
            ConvertOptions = convertOptions;
        }

        /* NoVerifyItemsは、[アトリビュートの削除, 柔軟なエラー処理]の実装の依存関係で定義した仕様。 */

        private static readonly List<string> NoVerifyItems = new List<string>
        {
            // プリンター設定のIPv4設定＞IPアドレスが優先設定側の機種に「UIから指定した場合に、変更できない値」がある空でない値で指定された場合、戻り値Errorにする。
            "$.settings.network.wired_network.tcp_ip.ip_address",
            // プリンター設定のIPv4設定＞サブネットマスクが優先設定側の機種に「UIから指定した場合に、変更できない値」がある空でない値で指定された場合、戻り値Errorにする。
            "$.settings.network.wired_network.tcp_ip.subnet_mask",
            // プリンター設定のIPv4設定＞ゲートウェイアドレスが優先設定側の機種に「UIから指定した場合に、変更できない値」がある空でない値で指定された場合、戻り値Errorにする。
            "$.settings.network.wired_network.tcp_ip.gateway",
            // プリンター設定のIPv4設定＞IPアドレスが優先設定側の機種に「UIから指定した場合に、変更できない値」がある空でない値で指定された場合、戻り値Errorにする。
            "$.settings.network.wlan_network.tcp_ip.ip_address",
            // プリンター設定のIPv4設定＞サブネットマスクが優先設定側の機種に「UIから指定した場合に、変更できない値」がある空でない値で指定された場合、戻り値Errorにする。
            "$.settings.network.wlan_network.tcp_ip.subnet_mask",
            // プリンター設定のIPv4設定＞ゲートウェイアドレスが優先設定側の機種に「UIから指定した場合に、変更できない値」がある空でない値で指定された場合、戻り値Errorにする。
            "$.settings.network.wlan_network.tcp_ip.gateway"
        };



        /// <summary>
        /// Builds the payload that writes settings to the device by passing the Write command to
        /// the helper chosen by port. Each log write is waited on, so it finishes before the
        /// conversion continues.
        /// </summary>
        public override byte[] ConvertForApply(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                // After this log line, each apply call resets NoVerifyPaths to a new copy of the
                // six static paths: ip_address, subnet_mask and gateway under both wired_network
                // and wlan_network tcp_ip. Later edits to NoVerifyPaths therefore do not reach the
                // static NoVerifyItems list.
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] {nameof(ConvertForApply)} is called").Wait();

                //柔軟なエラー処理
                NoVerifyPaths = new List<string>(NoVerifyItems);

                // On the print port the content is wrapped in a PJLWrapper whose Command is Write.
                return GetDataToSendToPrintPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Write, ref errors);
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] {nameof(ConvertForApply)} is called for Phoenix").Wait();

                //柔軟なエラー処理
                NoVerifyPaths = new List<string>(NoVerifyItems);

                // On the Phoenix port the returned payload is the bare content bytes, with no
                // wrapper.
                return GetDataToSendToPhoenixPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Write, ref errors);
            }
            else { throw new NotSupportedException("This data conversion when applying is not currently supported."); }
        }

        /// <summary>
        /// Uses the same dispatch as ConvertForApply but passes the Read command. It does not reset
        /// NoVerifyPaths, so the list keeps whatever the last apply call set.
        /// </summary>
        public override byte[] ConvertForRetrieve(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] {nameof(ConvertForRetrieve)} is called").Wait();
                return GetDataToSendToPrintPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Read, ref errors);
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] {nameof(ConvertForRetrieve)} is called for Phoenix").Wait();
                return GetDataToSendToPhoenixPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Read, ref errors);
            }
            else { throw new NotSupportedException("This data conversion when retrieving is not currently supported."); }
        }

        #region " inner helper function used by implementing methods "

        /// <summary>
        /// Works in three steps: it compacts the JSON files on disk, picks the body bytes and the
        /// flags, then wraps them in a PJLWrapper with Reboot set to Auto. The body and flags
        /// depend on the data type and passwords. Package with no encrypt password gives IsArchived
        /// true, IsEncrypted false and the file bytes. EncryptedPackage with no decrypt password
        /// gives true, true and the raw file. EncryptedPackage with a decrypt password gives true,
        /// false and the decrypted bytes. PlainJson gives false, false. A non-empty encrypt
        /// password gives true, true and a newly built encrypted package.
        /// </summary>
        internal byte[] GetDataToSendToPrintPort(SettingData settingData,
             SettingNativeConvertHelper.PJLWrapper.PackageCommand ReadOrWrite, ref List<SettingErrorInfo> errors)
        {
            // Each formatting call passes the same path as source and destination, so the files
            // are rewritten in place in compact Formatting.None form before any bytes are read. A
            // data type outside these three skips the rewrite.
            if (settingData.Type == SettingData.DataType.EncryptedPackage)
            {
                SettingUtils.FormatJsonInEdpk(settingData.SettingFilePath, settingData.SettingFilePath, settingData.PackageDecryptPassword, Newtonsoft.Json.Formatting.None);
                SettingUtils.FormatJson(settingData.SettingJsonPath, settingData.SettingJsonPath, Newtonsoft.Json.Formatting.None);
            }
            else if (settingData.Type == SettingData.DataType.Package)
            {
                SettingUtils.FormatJsonInDpk(settingData.SettingFilePath, settingData.SettingFilePath, Newtonsoft.Json.Formatting.None);
                SettingUtils.FormatJson(settingData.SettingJsonPath, settingData.SettingJsonPath, Newtonsoft.Json.Formatting.None);
            }
            else if (settingData.Type == SettingData.DataType.PlainJson)
            {
                SettingUtils.FormatJson(settingData.SettingJsonPath, settingData.SettingJsonPath, Newtonsoft.Json.Formatting.None);
            }

            // The branch depends on the password for the outgoing package, not the incoming one.
            // An empty password sends the content without new encryption, and any other value
            // builds a newly encrypted package in the else branch.
            if (string.IsNullOrEmpty(settingData.PackageEncryptPassword))//すでに封筒は開封されているため、PackageDecryptPasswordでの判定ではない。
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Device password is not set. Send data is not encrypted.").Wait();

                // isArchived is true for both package types even when a decrypted copy is sent, so
                // the wrapper still marks the body as an archive. PlainJson gives false.
                bool isArchived = (settingData.Type == SettingData.DataType.Package || settingData.Type == SettingData.DataType.EncryptedPackage);//isEncryptedとは異なる。
                bool isEncrypted = false;
                byte[] bDataForBinDataTag = null;
                if (settingData.Type == SettingData.DataType.EncryptedPackage)
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Original setting data is encrypted.").Wait();
                    if (string.IsNullOrEmpty(settingData.PackageDecryptPassword))
                    {
                        // もしかしたら「エラー」にすべき状況かもしれないが、
                        // 一応生きた情報のテストを可能とする側面や、時期のズレやリビジョンアップなどの対策を取るべく
                        // フト考察して、復号できなくてもそのままの「封筒暗号化されたファイル」を送信するものにする。
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Package password is not passed. Original setting data should be sent as is.").Wait();
                        // This is the only place IsEncrypted is set in the unencrypted branch,
                        // because the still-encrypted file is passed on unchanged and the flag
                        // marks it as such.
                        isEncrypted = true;//デバイス側は復号する。

                        bDataForBinDataTag = File.ReadAllBytes(settingData.SettingFilePath);
                    }
                    else
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Package password is set. Original setting data must be decrypted before send.").Wait();

                        //復号用実体パス
                        string dirPath = new DirectoryInfo(settingData.WorkingDirectoryName).FullName;
                        // A new GUID name in the working directory gives each decryption its own
                        // output file, for example a file named after the GUID with the .tmp
                        // extension. Repeated calls therefore never write to the same path.
                        Guid guid = Guid.NewGuid();
                        string decryptedPath = Path.Combine(dirPath, guid + ".tmp");

                        FilePackager.EncryptInfo encryptInfo = new FilePackager.EncryptInfo() { Password = settingData.PackageDecryptPassword };

                        // Blocks on the asynchronous decryption. A false result stops the whole
                        // conversion with NotSupportedException instead of adding an entry to
                        // errors.
                        bool result = FilePackager.DecryptFile(new FileInfo(settingData.SettingFilePath), new FileInfo(decryptedPath), encryptInfo).Result;

                        if (!result)
                        {
                            throw new NotSupportedException("Sorry... This case could not be resolved to predictable solution so far.");
                        }

                        // The decrypted bytes are sent with IsEncrypted still false and IsArchived
                        // true.
                        bDataForBinDataTag = File.ReadAllBytes(decryptedPath);
                    }
                }
                else
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Original setting data is not encrypted. It can be sent as is.").Wait();
                    // Package and PlainJson both read SettingFilePath here, not SettingJsonPath.
                    bDataForBinDataTag = File.ReadAllBytes(settingData.SettingFilePath);
                }

                // Reboot is Auto in both branches of this method. ConvertToSettingData treats any
                // value other than Off as requiring a reboot.
                SettingNativeConvertHelper.PJLWrapper pw = new SettingNativeConvertHelper.PJLWrapper
                {
                    IsArchived = isArchived,
                    IsEncrypted = isEncrypted,
                    Command = ReadOrWrite,
                    Reboot = SettingNativeConvertHelper.PJLWrapper.RebootSetting.Auto,
                    ContentBody = bDataForBinDataTag
                };

                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.isArchived : {pw.IsArchived}").Wait();
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.isEncrypted : {pw.IsEncrypted}").Wait();
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.{nameof(SettingNativeConvertHelper.PJLWrapper.Command)} : {pw.Command}").Wait();
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.{nameof(SettingNativeConvertHelper.PJLWrapper.Reboot)} : {pw.Reboot}").Wait();

                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.{nameof(SettingNativeConvertHelper.PJLWrapper.ContentBody)}.Length : {pw.ContentBody.Length}").Wait();
                // Result blocks until WrapPackageToByteArray completes, so the method returns the
                // finished wrapped bytes synchronously.
                return pw.WrapPackageToByteArray().Result;
            }
            else//パスワードを入力している⇒本番運用では封筒暗号化されたファイルを送る必要がある。
            {
                // With an outgoing password, both flags are forced true whatever the source type.
                // The body comes from GetEncryptedPackage, which receives errors by reference and
                // can add entries to it.
                SettingNativeConvertHelper.PJLWrapper pw = new SettingNativeConvertHelper.PJLWrapper
                {
                    IsArchived = true,
                    IsEncrypted = true,

                    Command = ReadOrWrite,
                    Reboot = SettingNativeConvertHelper.PJLWrapper.RebootSetting.Auto,

                    ContentBody = settingData.GetEncryptedPackage(ref errors)
                };

                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.isArchived : {pw.IsArchived}").Wait();
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.isEncrypted : {pw.IsEncrypted}").Wait();
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.{nameof(SettingNativeConvertHelper.PJLWrapper.Command)} : {pw.Command}").Wait();
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.{nameof(SettingNativeConvertHelper.PJLWrapper.Reboot)} : {pw.Reboot}").Wait();

                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingNativeConvertHelper.PJLWrapper)}.{nameof(SettingNativeConvertHelper.PJLWrapper.ContentBody)}.Length : {pw.ContentBody.Length}").Wait();
                return pw.WrapPackageToByteArray().Result;
            }
        }

        /// <summary>
        /// Follows GetDataToSendToPrintPort step for step: it compacts the JSON, picks the body,
        /// and decrypts when needed. It then returns the content bytes directly, so no archive or
        /// encryption flags travel with them. For example, EncryptedPackage with no decrypt
        /// password returns the raw encrypted file bytes.
        /// </summary>
        internal byte[] GetDataToSendToPhoenixPort(SettingData settingData,
  SettingNativeConvertHelper.PJLWrapper.PackageCommand ReadOrWrite, ref List<SettingErrorInfo> errors)
        {
            if (settingData.Type == SettingData.DataType.EncryptedPackage)
            {
                SettingUtils.FormatJsonInEdpk(settingData.SettingFilePath, settingData.SettingFilePath, settingData.PackageDecryptPassword, Newtonsoft.Json.Formatting.None);
                SettingUtils.FormatJson(settingData.SettingJsonPath, settingData.SettingJsonPath, Newtonsoft.Json.Formatting.None);
            }
            else if (settingData.Type == SettingData.DataType.Package)
            {
                SettingUtils.FormatJsonInDpk(settingData.SettingFilePath, settingData.SettingFilePath, Newtonsoft.Json.Formatting.None);
                SettingUtils.FormatJson(settingData.SettingJsonPath, settingData.SettingJsonPath, Newtonsoft.Json.Formatting.None);
            }
            else if (settingData.Type == SettingData.DataType.PlainJson)
            {
                SettingUtils.FormatJson(settingData.SettingJsonPath, settingData.SettingJsonPath, Newtonsoft.Json.Formatting.None);
            }

            if (string.IsNullOrEmpty(settingData.PackageEncryptPassword))//すでに封筒は開封されているため、PackageDecryptPasswordでの判定ではない。
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Device password is not set. Send data is not encrypted.").Wait();

                byte[] bDataForPhoenixCommand = null;

                if (settingData.Type == SettingData.DataType.EncryptedPackage)
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Original setting data is encrypted.").Wait();
                    if (string.IsNullOrEmpty(settingData.PackageDecryptPassword))
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Package password is not passed. Original setting data should be sent as is.").Wait();
                        // Unlike the print-port path, nothing here records that these bytes are
                        // still encrypted.
                        bDataForPhoenixCommand = File.ReadAllBytes(settingData.SettingFilePath);
                    }
                    else
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Package password is set. Original setting data must be decrypted before send.").Wait();

                        //復号用実体パス
                        string dirPath = new DirectoryInfo(settingData.WorkingDirectoryName).FullName;
                        Guid guid = Guid.NewGuid();
                        string decryptedPath = Path.Combine(dirPath, guid + ".tmp");

                        FilePackager.EncryptInfo encryptInfo = new FilePackager.EncryptInfo() { Password = settingData.PackageDecryptPassword };

                        // A failed decryption throws NotSupportedException, just as it does for
                        // the print port.
                        bool result = FilePackager.DecryptFile(new FileInfo(settingData.SettingFilePath), new FileInfo(decryptedPath), encryptInfo).Result;

                        if (!result)
                        {
                            throw new NotSupportedException("Sorry... This case could not be resolved to predictable solution so far.");
                        }

                        bDataForPhoenixCommand = File.ReadAllBytes(decryptedPath);
                    }
                }
                else
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] Original setting data is not encrypted. It can be sent as is.").Wait();
                    bDataForPhoenixCommand = File.ReadAllBytes(settingData.SettingFilePath);
                }

                // These bytes are the whole Phoenix payload.
                return bDataForPhoenixCommand;
            }

            //パスワードを入力している⇒本番運用では封筒暗号化されたファイルを送る必要がある。
            return settingData.GetEncryptedPackage(ref errors);
        }

#endregion
        
        /// <summary>
        /// Print-port replies carry their own flags, so the data type is read from the wrapper.
        /// Phoenix replies carry none, so the type must come from the dataType argument. The
        /// password is passed on for decrypting encrypted packages.
        /// </summary>
        public override SettingData AnalyzeAcquiredData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null, SettingData.DataType? dataType = null)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] {nameof(AnalyzeAcquiredData)} is called").Wait();
                SettingData analyzedSettingData = ConvertToSettingData(data, ref errors, password);
                // The null-conditional operator keeps this log line from throwing when
                // ConvertToSettingData returns null after a wrapper error.
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(SettingData)} Type : {analyzedSettingData?.Type}").Wait();
                return analyzedSettingData;
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                // With no wrapper to read the type from, a missing dataType becomes one
                // InvalidParameter error and a null result rather than an exception.
                if (dataType == null)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, $"[{nameof(SettingNativeConverter)}] {nameof(SettingData)}.{nameof(SettingData.DataType)} has not been retained correctly."));
                    return null;
                }

                // The SettingData is created from a null string and filled by SetData. SetData may
                // add entries to errors instead of failing.
                SettingData analyzedSettingData = new SettingData((string)null);
                analyzedSettingData.SetData(data, dataType.Value, ref errors, password);

                return analyzedSettingData;
            }
            else { throw new NotSupportedException("This data analyzation is not currently supported."); }
        }
        
        /// <summary>
        /// Extracts the content body from a reply. A print-port reply is unwrapped and its error
        /// code is turned into exactly one SettingErrorInfo on failure. Phoenix data is returned
        /// unchanged.
        /// </summary>
        public override byte[] GetContentDataFromRetrievedData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, $"[{nameof(SettingNativeConverter)}] {nameof(GetContentDataFromRetrievedData)} is called").Wait();
                SettingNativeConvertHelper.PJLWrapper pjlwrap = SettingNativeConvertHelper.PJLWrapper.FromByteArray(data);

                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, $"[{nameof(SettingNativeConverter)}] {nameof(pjlwrap)}.{nameof(pjlwrap.Error)} : {pjlwrap.Error}").Wait();

                // DoneWithSomeUnsupportedItems counts as success, so a partly applied reply still
                // returns its body and adds no error.
                if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.Success ||
                    pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems)
                {
                    //成功時pjlwrap.ContentBodyに情報が入っている。
                    return pjlwrap.ContentBody;
                }
                else if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.InvalidPassword ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.EncDecError)
                {
                    // Both password and encryption failures are reported as AuthenticationError
                    // with one shared message.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.AuthenticationError, $"Password is incorrect or the specified .edpk file is not packaged with correct password."));
                }
                else if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.AttributeError)
                {
                    // AttributeError is treated as a software_id mismatch between the setting file
                    // and the device, and is reported as InvalidParameter.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, "The \"$.attributes.software_id\" field in the setting file is not compatible with the target device."));
                }
                else if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.PjlUelNotFound ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.HeaderError ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.DataError ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.UnpackError ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.InvalidDataSize)
                {
                    // Framing and content errors use the enum name as the message. For example,
                    // HeaderError produces the text "HeaderError".
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, pjlwrap.Error.ToString()));
                }
                else if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.PrinterBusy ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.MemoryError ||
                         pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.FileAccessError)
                {
                    // Busy, memory and file access conditions are classed as DeviceError, with the
                    // enum name as the message.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceError, pjlwrap.Error.ToString()));
                }
                else
                {
                    // Any error value not matched above falls into Other, with its name as the
                    // message.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, pjlwrap.Error.ToString()));
                }

                // Each failure branch reaches this point after adding exactly one error, so the
                // caller sees null together with a non-empty errors list.
                return null;
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                // Phoenix replies have no wrapper, so the bytes received are already the content.
                return data;
            }
            else { throw new NotSupportedException("This data parse is not currently supported."); }
        }



        #region " private helper method "

        /// <summary>
        /// Convert SettingNativeConvertHelper.Storing data (byte[]) to SettingData class
        /// </summary>
        /// <param name="data">data to be converted</param>
        /// <param name="errors">error information should be added here when conversion failed</param>
        /// <param name="password">required only when *.edpk file is retrieved to decrypt data</param>
        /// <returns>the converted result would be answered here</returns>
        internal static SettingData ConvertToSettingData(byte[] data, ref List<SettingErrorInfo> errors, string password = null)
        {
            // Parses the wrapper first. Only Success or DoneWithSomeUnsupportedItems lets the
            // content body through to SetData.
            SettingNativeConvertHelper.PJLWrapper pjlwrap = SettingNativeConvertHelper.PJLWrapper.FromByteArray(data);

            byte[] bContentBody;
            if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.Success ||
                pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems)
            {
                bContentBody = pjlwrap.ContentBody;
            }
            else
            {
                // Unlike GetContentDataFromRetrievedData, every failure here, including password
                // errors, is reported as InvalidParameter with the enum name.
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, pjlwrap.Error.ToString()));
                return null;
            }

            SettingData setdata = new SettingData((string)null);
            SettingData.DataType dataType = SettingData.DataType.PlainJson;
            // Encryption takes precedence over archiving. For example, IsEncrypted true with
            // IsArchived true gives EncryptedPackage, IsEncrypted false with IsArchived true gives
            // Package, and both false leave the PlainJson default.
            if (pjlwrap.IsEncrypted)
            {
                dataType = SettingData.DataType.EncryptedPackage;
            }
            else if (pjlwrap.IsArchived)
            {
                dataType = SettingData.DataType.Package;
            }
            // Both Auto and On mark a reboot as required, and only Off clears it.
            setdata.IsRebootRequired = (pjlwrap.Reboot != SettingNativeConvertHelper.PJLWrapper.RebootSetting.Off);
            // The password is needed only when the inferred type is EncryptedPackage. With a null
            // password, SetData handles the encrypted body as it chooses and may add entries to
            // errors.
            setdata.SetData(bContentBody, dataType, ref errors, password);
            return setdata;
        }

        #endregion

        /// <summary>
        /// チェック関数の取得
        /// </summary>
        /// <returns></returns>
        public override Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            // The check ignores the sent bytes and decides completion from the received buffer
            // alone, using IsEndOfData.
            return (received, sent) => SettingNativeConvertHelper.PJLWrapper.IsEndOfData(received);
        }
    }
}
