using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using DeployLib.SettingProfilesFile;

namespace DeployLib
{
    /// <summary>
    /// PJL framing and PML (DMINFO) commands of the PJL converter. Each setting in the PJL table goes to its target:
    /// an OID as "@PJL DMINFO" (PML set / get), a PJL variable name as "@PJL DEFAULT NAME=VALUE" / "@PJL DINQUIRE NAME".
    /// </summary>
    public class SettingPjlConvertHelper
    {
        public const string PJL_UEL_START = "\u001B%-12345X@PJL\r\n";
        public const string PJL_UEL_END = "\u001B%-12345X";
        public const string PJL_PML = "@PJL DMINFO ASCIIHEX=\"{0}\"";

        /// <summary>Secure Function Lock: initialisation (PJL data, no value of its own).</summary>
        public const string OID_SFL_FUNCLOCK_INIT = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.1.0";

        /// <summary>Secure Function Lock: settings (PJL data, no value of its own).</summary>
        public const string OID_SFL_FUNCLOCK_SETTING = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.2.0";

        private const string PJL_DEFAULT = "@PJL DEFAULT {0}={1}";
        private const string PJL_DINQUIRE = "@PJL DINQUIRE ";
        private const string LINE_END = "\r\n";
        private const string REPLY_END = "\r\n\f";

        public class PjlConvertOptions
        {
            public List<PjlConversionTableItem> PjlConversionTable { get; set; }

            /// <summary>JSONPath to (device value to value in the setting file).</summary>
            public Dictionary<string, Dictionary<string, string>> EnumConversionTable { get; set; }

            public string Schema { get; set; }

            public bool RtcDevice { get; set; }
        }

        private readonly PjlConvertOptions _options;

        public SettingPjlConvertHelper(PjlConvertOptions options)
        {
            _options = options;
        }

        /// <summary>The PJL table (ConvertOptions.PjlTable: the CSV text, or the path of a CSV file); empty when there is none.</summary>
        public static List<PjlConversionTableItem> LoadPjlTable(ConvertOptions options)
        {
            return ReadCsv(options.PjlTable).Skip(1).Where(row => row.Length >= 7).Select(row => new PjlConversionTableItem
            {
                JsonPath = row[0],
                Target = row[1],
                TargetNonRtc = string.IsNullOrEmpty(row[2]) ? null : row[2],
                Type = row[3],
                NoVerify = string.Equals(row[4], "true", StringComparison.OrdinalIgnoreCase),
                NeedReboot = string.Equals(row[5], "true", StringComparison.OrdinalIgnoreCase),
                CheckType = string.IsNullOrEmpty(row[6]) ? PjlConversionTableItem.ValueCheckType.AsIs : (PjlConversionTableItem.ValueCheckType)Enum.Parse(typeof(PjlConversionTableItem.ValueCheckType), row[6], true),
            }).ToList();
        }

        /// <summary>The enum table (ConvertOptions.EnumTable: rows "json_path,value=display,..."; CSV text or file path).</summary>
        public static Dictionary<string, Dictionary<string, string>> LoadEnumTable(ConvertOptions options)
        {
            var table = new Dictionary<string, Dictionary<string, string>>();
            foreach (var row in ReadCsv(options.EnumTable).Where(row => row.Length > 1 && row[0].StartsWith("$.")))
            {
                table[row[0]] = row.Skip(1).Select(pair => pair.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);
            }
            return table;
        }

        /// <summary>The text of the schema file ConvertOptions.Schema names; empty when there is none.</summary>
        public static string LoadSchema(ConvertOptions options)
        {
            return File.Exists(options.Schema) ? File.ReadAllText(options.Schema) : string.Empty;
        }

        private static List<string[]> ReadCsv(string csv)
        {
            if (string.IsNullOrEmpty(csv))
            {
                return new List<string[]>();
            }
            return SettingProfilesCsv.Read(File.Exists(csv) ? File.ReadAllText(csv) : csv);
        }

        public byte[] ConvertForApply(SettingData data, ref List<SettingErrorInfo> errors)
        {
            return CreateRequest(data, SettingConverter.CommandType.Set, ref errors);
        }

        public byte[] ConvertForRetrieve(SettingData data, ref List<SettingErrorInfo> errors)
        {
            return CreateRequest(data, SettingConverter.CommandType.Get, ref errors);
        }

        /// <summary>One PJL line per setting of the table (a set skips null values); other settings are errors unless IgnorePjlError.</summary>
        private byte[] CreateRequest(SettingData data, SettingConverter.CommandType command, ref List<SettingErrorInfo> errors)
        {
            var ignoreError = data.Converter.ConvertOptions.IgnorePjlError;
            var pjl = new StringBuilder(PJL_UEL_START);
            foreach (var setting in data.Settings.Where(s => s.Key.StartsWith("$.settings.")))
            {
                var item = _options.PjlConversionTable.FirstOrDefault(i => i.JsonPath == setting.Key);
                try
                {
                    if (item == null)
                    {
                        throw new KeyNotFoundException("The setting is not in the PJL table: " + setting.Key);
                    }
                    if (command == SettingConverter.CommandType.Set && setting.Value == null)
                    {
                        continue;
                    }
                    var target = GetTarget(item);
                    var value = ToDeviceValue(item, setting.Value);
                    if (IsOid(target))
                    {
                        var param = new DmInfoParam { Command = command, Oid = target, TypeName = item.Type, Value = value };
                        pjl.AppendFormat(PJL_PML, param.ToAsciiHex());
                    }
                    else if (command == SettingConverter.CommandType.Set)
                    {
                        pjl.AppendFormat(PJL_DEFAULT, target, value is string ? "\"" + value + "\"" : value.ToString().ToUpperInvariant());
                    }
                    else
                    {
                        pjl.Append(PJL_DINQUIRE).Append(target);
                    }
                    pjl.Append(LINE_END);
                }
                catch (Exception e)
                {
                    if (!ignoreError)
                    {
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.CannotConvertToPjl, e.Message));
                    }
                }
            }
            return Encoding.UTF8.GetBytes(pjl.Append(PJL_UEL_END).ToString());
        }

        /// <summary>The device's reply (items ended by "\r\n\f") as settings: JSONPath to value.</summary>
        public Dictionary<string, object> AnalyzeAcquiredDataPjl(byte[] data, ref List<SettingErrorInfo> errors)
        {
            var settings = new Dictionary<string, object>();
            foreach (var reply in Encoding.UTF8.GetString(data ?? new byte[0]).Split(new[] { REPLY_END }, StringSplitOptions.RemoveEmptyEntries))
            {
                string target = null;
                object value = null;
                if (reply.StartsWith(PJL_DINQUIRE))
                {
                    var lines = reply.Split(new[] { LINE_END }, StringSplitOptions.RemoveEmptyEntries);
                    target = lines[0].Substring(PJL_DINQUIRE.Length).Trim();
                    var text = lines.Length > 1 && lines[1] != "?" ? lines[1] : null;
                    int number;
                    bool flag;
                    value = text == null ? null : int.TryParse(text, out number) ? number : bool.TryParse(text, out flag) ? flag
                        : (object)(text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text);
                }
                else
                {
                    var param = DmInfoParam.FromAsciiHex(reply.Trim(), _options.PjlConversionTable);
                    if (param != null && param.Error == DmInfoParam.ErrorType.None)
                    {
                        target = param.Oid;
                        value = param.Value;
                    }
                }

                var item = _options.PjlConversionTable.FirstOrDefault(i => GetTarget(i) == target);
                if (value == null || item == null)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.CannotConvertFromPjl, reply.Trim()));
                    continue;
                }
                Dictionary<string, string> enums;
                string display;
                if (_options.EnumConversionTable.TryGetValue(item.JsonPath, out enums) && enums.TryGetValue(value.ToString(), out display))
                {
                    value = display;
                }
                settings[item.JsonPath] = value;
            }
            return settings;
        }

        /// <summary>The PJL command lines of a request, or the answered items (each ended by a form feed) of a reply.</summary>
        public static int GetNumberOfLines(byte[] data)
        {
            var text = Encoding.UTF8.GetString(data);
            return text.StartsWith(PJL_UEL_START)
                ? text.Split(new[] { LINE_END }, StringSplitOptions.None).Count(line => line.StartsWith("@PJL "))
                : text.Count(c => c == '\f');
        }

        private string GetTarget(PjlConversionTableItem item)
        {
            return _options.RtcDevice || item.TargetNonRtc == null ? item.Target : item.TargetNonRtc;
        }

        private static bool IsOid(string target)
        {
            return char.IsDigit(target[0]);
        }

        /// <summary>The value as the device takes it: the enum table's device value, a coded secret (BEManager) as its text.</summary>
        private object ToDeviceValue(PjlConversionTableItem item, object value)
        {
            Dictionary<string, string> enums;
            if (value != null && _options.EnumConversionTable.TryGetValue(item.JsonPath, out enums) && enums.ContainsValue(value.ToString()))
            {
                return enums.First(e => e.Value == value.ToString()).Key;
            }
            if (value is byte[] && item.Type != PjlConversionTableItem.TYPE_BINARYHEX)
            {
                return BEManager.ConvertToInputData((byte[])value);
            }
            return value;
        }
    }
}
