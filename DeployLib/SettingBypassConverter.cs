/*
 * A SettingConverter that does no conversion. Apply returns the setting file's raw bytes. Retrieve
 * and analysis return null. Content extraction hands the input back unchanged. The read end check
 * never reports completion. Each override writes a trace line and blocks on it with Wait before it
 * does anything else.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DeployLib
{
    public class SettingBypassConverter : SettingConverter
    {
        public SettingBypassConverter(ConvertOptions convertOptions) : base(convertOptions)
        {
            // Assigns ConvertOptions again after the base constructor has received the same
            // object.
            ConvertOptions = convertOptions;
        }

        public override byte[] ConvertForApply(SettingData data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingBypassConverter] ConvertForApply is called").Wait();
            // Reads the whole file as-is. A missing or unreadable path throws out of this method,
            // and nothing is added to errors.
            return File.ReadAllBytes(data.SettingFilePath);
        }

        public override byte[] ConvertForRetrieve(SettingData data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingBypassConverter] ConvertForRetrieve is called").Wait();
            return null;
        }

        public override SettingData AnalyzeAcquiredData(byte[] data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors,
            string password = null,
            SettingData.DataType? dataType = null)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingBypassConverter] AnalyzeAcquiredData is called").Wait();
            return null;
        }

        public override byte[] GetContentDataFromRetrievedData(byte[] data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors,
            string password = null)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingBypassConverter] GetContentDataFromRetrievedData is called").Wait();
            // Passes the retrieved bytes through untouched, null included.
            return data;
        }

        public override Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            // Returns false for every received/sent pair, so this check never signals that a read
            // is complete.
            return (received, sent) => false;
        }
    }
}
