/*
 * Converts device settings to and from PJL by delegating to SettingPjlConvertHelper. Apply,
 * retrieve and analysis each reload the PJL table, enum table and schema from ConvertOptions on
 * every call. Each then dumps the schema to a debug file named for that operation and hands the
 * work to a fresh helper. Apply also records which JSON paths skip verification. Analysis wraps
 * the parsed settings as PlainJson and flags a reboot when any parsed key maps to a table item
 * that needs one. A read counts as complete once the response has at least as many lines as the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeployLib
{
    public class SettingPjlConverter : SettingConverter
    {
        public SettingPjlConverter(ConvertOptions convertOptions) : base(convertOptions)
        {
            ConvertOptions = convertOptions;
        }

        public override byte[] ConvertForApply(SettingData data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingPjlConverter] ConvertForApply is called").Wait();

            // The tables and schema are loaded anew here rather than cached, so changes to
            // ConvertOptions take effect on the next call.
            var options = new SettingPjlConvertHelper.PjlConvertOptions
                          {
                              PjlConversionTable = SettingPjlConvertHelper.LoadPjlTable(ConvertOptions),
                              EnumConversionTable = SettingPjlConvertHelper.LoadEnumTable(ConvertOptions),
                              Schema = SettingPjlConvertHelper.LoadSchema(ConvertOptions),
                              RtcDevice = ConvertOptions.ForDeviceWithRtc
                          };

            SettingDebugger.Instance[DeviceForDebug].DumpString(
                "json_schema_for_pjl_apply.json",
                options.Schema);

            var pjlHelper = new SettingPjlConvertHelper(options);
            // NoVerifyPaths is set only by apply, and it is replaced on each call. ToList
            // materializes it before the helper runs.
            var noVerifyItems = options.PjlConversionTable.Where(item => item.NoVerify);
            NoVerifyPaths = noVerifyItems.Select(item => item.JsonPath).ToList();

            // errors is passed by ref, so the helper can append to the caller's list or replace
            // it.
            return pjlHelper.ConvertForApply(data, ref errors);
        }

        public override byte[] ConvertForRetrieve(SettingData data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingPjlConverter] ConvertForRetrieve is called").Wait();

            var options = new SettingPjlConvertHelper.PjlConvertOptions
                          {
                              PjlConversionTable = SettingPjlConvertHelper.LoadPjlTable(ConvertOptions),
                              EnumConversionTable = SettingPjlConvertHelper.LoadEnumTable(ConvertOptions),
                              Schema = SettingPjlConvertHelper.LoadSchema(ConvertOptions),
                              RtcDevice = ConvertOptions.ForDeviceWithRtc
                          };

            SettingDebugger.Instance[DeviceForDebug].DumpString(
                "json_schema_for_pjl_retrieve.json",
                options.Schema);

            var pjlHelper = new SettingPjlConvertHelper(options);

            return pjlHelper.ConvertForRetrieve(data, ref errors);
        }

        public override SettingData AnalyzeAcquiredData(byte[] data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors,
            string password = null,
            SettingData.DataType? dataType = null)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingPjlConverter] AnalyzeAcquiredData is called").Wait();

            var options = new SettingPjlConvertHelper.PjlConvertOptions
                          {
                              PjlConversionTable = SettingPjlConvertHelper.LoadPjlTable(ConvertOptions),
                              EnumConversionTable = SettingPjlConvertHelper.LoadEnumTable(ConvertOptions),
                              Schema = SettingPjlConvertHelper.LoadSchema(ConvertOptions),
                              RtcDevice = ConvertOptions.ForDeviceWithRtc
                          };

            SettingDebugger.Instance[DeviceForDebug].DumpString(
                "json_schema_for_pjl_analyze.json",
                options.Schema);

            var pjlHelper = new SettingPjlConvertHelper(options);
            // The keys of the returned settings are what the reboot check below matches against
            // table JsonPaths.
            var settings = pjlHelper.AnalyzeAcquiredDataPjl(data, ref errors);

            // The constructor gets null, and the content is supplied through the initializer as
            // plain JSON settings.
            return new SettingData(null)
                   {
                       Type = SettingData.DataType.PlainJson,
                       Settings = settings,
                       IsRebootRequired = IsDeviceRebootRequired(
                           options.PjlConversionTable,
                           new List<string>(settings.Keys))
                   };
        }

        public override byte[] GetContentDataFromRetrievedData(byte[] data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors,
            string password = null)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLine(
                SettingLogger.LogLevel.Trace,
                "[SettingPjlConverter] GetContentDataFromRetrievedData is called").Wait();
            // PJL responses need no unwrapping, so the retrieved bytes are returned as they are.
            return data;
        }

        public override Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            // The sent request's line count is recomputed on every call. With a 3-line request, a
            // 2-line response gives false, and a 3-line or longer response gives true.
            return (received, sent) =>
                   {
                       var expectedNumberOfLines = SettingPjlConvertHelper.GetNumberOfLines(sent);
                       return SettingPjlConvertHelper.GetNumberOfLines(received) >= expectedNumberOfLines;
                   };
        }

        public override bool IsAdministratorAuthenticationRequired()
        {
            // PJL operations always require administrator authentication.
            return true;
        }

        /// <summary>
        /// Compares every key with every table item and returns true at the first exact,
        /// case-sensitive JsonPath match whose NeedReboot is set. Keys ["a","b"] with items {a,
        /// NeedReboot false} and {b, NeedReboot true} return true on "b". An empty key list or
        /// table returns false.
        /// </summary>
        private static bool IsDeviceRebootRequired(List<PjlConversionTableItem> items, List<string> jsonKeys)
        {
            foreach (var key in jsonKeys)
            {
                foreach (var item in items)
                {
                    if (!string.Equals(key, item.JsonPath) || !item.NeedReboot)
                    {
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
