using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norvirex.DataControl;

namespace DeployLib
{
    public static class SettingUtils
    {
        /// <summary>The folder under the temp path that holds the work directories.</summary>
        public const string WORKDIR_BASE = "DeployLib";

        /// <summary>The PML object that resets the device (Printer MIB prtGeneralReset) and its value powerCycleReset.</summary>
        private const string OID_PRT_GENERAL_RESET = "1.3.6.1.2.1.43.5.1.1.3.1";
        private const int POWER_CYCLE_RESET = 4;

        /// <summary>A new, unique work directory path (not created).</summary>
        public static string GetWorkDirectoryName()
        {
            return Path.Combine(Path.GetTempPath(), WORKDIR_BASE, Guid.NewGuid().ToString());
        }

        /// <summary>The leaves of a JSON file as "$." + path to value (int for integers, string, bool, null).</summary>
        public static Dictionary<string, object> ParseSettings(string jsonPath)
        {
            var settings = new Dictionary<string, object>();
            JObject root;
            using (var reader = new JsonTextReader(File.OpenText(jsonPath)) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }
            foreach (var leaf in root.Descendants().OfType<JValue>())
            {
                object value = leaf.Value;
                if (leaf.Type == JTokenType.Integer && value is long number && number >= int.MinValue && number <= int.MaxValue)
                {
                    value = (int)number;
                }
                settings["$." + leaf.Path] = value;
            }
            return settings;
        }

        /// <summary>The JSON text of flat settings (the inverse of <see cref="ParseSettings"/>).</summary>
        public static string CreateJsonFromSettingDic(Dictionary<string, object> settings)
        {
            var root = new JObject();
            foreach (var setting in settings)
            {
                var value = setting.Value;
                if (value is byte[] && BEManager.NeedConvert(setting.Key))
                {
                    value = BEManager.ConvertToInputData((byte[])value);
                }
                var names = setting.Key.Split('.').Skip(1).ToArray();
                var node = root;
                foreach (var name in names.Take(names.Length - 1))
                {
                    node = (JObject)(node[name] ?? (node[name] = new JObject()));
                }
                node[names.Last()] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            return root.ToString();
        }

        /// <summary>Whether the file's content is a JSON object.</summary>
        public static bool IsJson(FileInfo file)
        {
            try
            {
                return JToken.Parse(File.ReadAllText(file.FullName)) is JObject;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Rewrites a JSON file with that formatting (None: minified); nothing for a missing file.</summary>
        public static void FormatJson(string src, string dst, Formatting formatting)
        {
            if (!File.Exists(src))
            {
                return;
            }
            File.WriteAllText(dst, FormatJsonText(File.ReadAllText(src), formatting));
        }

        /// <summary>Rewrites every .json in a DPK with that formatting into dst (may be src).</summary>
        public static void FormatJsonInDpk(string src, string dst, Formatting formatting)
        {
            using (var zip = ZipFile.Read(new MemoryStream(File.ReadAllBytes(src))))
            {
                foreach (var entry in zip.Entries.Where(e => Path.GetExtension(e.FileName).Equals(".json", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    var json = new MemoryStream();
                    entry.Extract(json);
                    zip.UpdateEntry(entry.FileName, FormatJsonText(Encoding.UTF8.GetString(json.ToArray()), formatting));
                }
                zip.Save(dst);
            }
        }

        /// <summary>Rewrites every .json in an EDPK with that formatting into dst (may be src); nothing without the password.</summary>
        public static void FormatJsonInEdpk(string src, string dst, string password, Formatting formatting)
        {
            var dpk = new FileInfo(dst + ".dpk");
            var encryptInfo = new FilePackager.EncryptInfo { Password = password };
            if (string.IsNullOrEmpty(password) || !FilePackager.DecryptFile(new FileInfo(src), dpk, encryptInfo).Result)
            {
                return;
            }
            try
            {
                FormatJsonInDpk(dpk.FullName, dpk.FullName, formatting);
                FilePackager.EncryptFile(dpk, new FileInfo(dst), encryptInfo).Wait();
            }
            finally
            {
                dpk.Delete();
            }
        }

        private static string FormatJsonText(string json, Formatting formatting)
        {
            return JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }).ToString(formatting);
        }

        /// <summary>
        /// The schema file for the device's schema revision: a file path as it is; in a folder, the relative path given,
        /// else "v&lt;revision&gt;/setting_schema.json" (as "$.attributes.schema" names it).
        /// </summary>
        public static string GetSchemaPath(string schemaFile, SchemaDefinition.RevisionNumber revision, string relativePath)
        {
            if (!Directory.Exists(schemaFile))
            {
                return schemaFile;
            }
            return Path.Combine(schemaFile, relativePath ?? string.Format("v{0}/setting_schema.json", (int)revision));
        }

        /// <summary>Adds the path of every token under the given one (not its own) to paths.</summary>
        public static List<string> DumpJsonPath(List<string> paths, JToken token)
        {
            paths.AddRange(((JContainer)token).Descendants().Select(t => t.Path));
            return paths;
        }

        /// <summary>Whether a setting of PJL data needs a reboot (NeedReboot in the PJL table of its converter).</summary>
        public static bool IsDeviceRebootRequired(SettingData data)
        {
            return SettingPjlConvertHelper.LoadPjlTable(data.Converter.ConvertOptions).Any(item => item.NeedReboot && data.Settings.ContainsKey(item.JsonPath));
        }

        /// <summary>The time (ms) a device needs after receiving data of that length: the base wait and 1 ms per 100 bytes.</summary>
        public static int CalculateWaitTimeForDeviceReady(int dataLength, int baseWaitMs)
        {
            return baseWaitMs + dataLength / 100;
        }

        /// <summary>Waits <see cref="CalculateWaitTimeForDeviceReady"/> and returns the time waited (ms).</summary>
        public static int WaitAlongWithDataSize(int dataLength, int baseWaitMs)
        {
            var waitTime = CalculateWaitTimeForDeviceReady(dataLength, baseWaitMs);
            Thread.Sleep(waitTime);
            return waitTime;
        }

        /// <summary>Asks the device to restart: the Phoenix reboot action where the device offers it, else a PML reset over the print port.</summary>
        public static bool RequestDeviceReboot(DeviceProfile device, CancellationToken token)
        {
            try
            {
                if (PhoenixPortController.IsActionSupported(device).Result)
                {
                    var taskID = Guid.NewGuid().ToString();
                    try
                    {
                        var controller = PhoenixPortController.CreatePhoenixPortController(taskID, device).Result;
                        controller.Controller.ExecuteAction(controller.SessionObject, BrAction.Reboot).Wait(token);
                        return true;
                    }
                    finally
                    {
                        PhoenixSessionManager.Instance.RemoveSessionObject(taskID);
                    }
                }
                var reset = new DmInfoParam { Command = SettingConverter.CommandType.Set, Oid = OID_PRT_GENERAL_RESET, TypeName = PjlConversionTableItem.TYPE_INTEGER, Value = POWER_CYCLE_RESET };
                var request = SettingPjlConvertHelper.PJL_UEL_START + string.Format(SettingPjlConvertHelper.PJL_PML, reset.ToAsciiHex()) + "\r\n" + SettingPjlConvertHelper.PJL_UEL_END;
                return new SettingCommunicator().Send(device, Encoding.ASCII.GetBytes(request), token).Result == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A query holding every property of the schema for the revision (the device's when unchecked), each leaf null; "{}" without a schema.</summary>
        public static string CreateDefaultJson(string schema, SchemaDefinition.RevisionNumber revision, DeviceProfile device)
        {
            if (revision == SchemaDefinition.RevisionNumber.Unchecked)
            {
                revision = (SchemaDefinition.RevisionNumber)device.JsonSchemaVersion;
            }
            var schemaFile = GetSchemaPath(schema, revision, null);
            return (File.Exists(schemaFile) ? DefaultValues(JObject.Parse(File.ReadAllText(schemaFile))) : new JObject()).ToString();
        }

        private static JObject DefaultValues(JToken schema)
        {
            var properties = schema["properties"] as JObject ?? new JObject();
            return new JObject(properties.Properties().Select(p => new JProperty(p.Name, p.Value["properties"] != null ? (JToken)DefaultValues(p.Value) : JValue.CreateNull())));
        }

        /// <summary>The device for a log line: model, serial number and interface (no password).</summary>
        public static string MakeDeviceProfileString(DeviceProfile device)
        {
            return string.Format("{0}, {1}, {2}", device.ModelName, device.SerialNumber, device.Interface);
        }

        /// <summary>
        /// The converter for the data and the port it goes through: bypass for data that is no setting file, else PJL or native by
        /// the force flags or the device's JSON schema revision (V1 and later: native); native goes over Phoenix when the mode is
        /// not NetworkDirect and the device takes DPK settings there.
        /// </summary>
        internal static async Task<(SettingConverter, SettingCommunicationPort)> CreateConverter(DeviceProfile device, ConvertOptions options, SettingData.DataType type, SettingCommunicationMode mode)
        {
            SettingConverter converter;
            if (type == SettingData.DataType.Other)
            {
                converter = new SettingBypassConverter(options);
            }
            else if (options.ForcePjl || !options.ForceNative && device.JsonSchemaVersion < (int)SchemaDefinition.RevisionNumber.V1)
            {
                converter = new SettingPjlConverter(options);
            }
            else
            {
                converter = new SettingNativeConverter(options);
            }
            converter.DeviceForDebug = device;
            var phoenix = converter is SettingNativeConverter && mode != SettingCommunicationMode.NetworkDirect
                && await PhoenixPortController.IsDPKSettingSupported(device).ConfigureAwait(false);
            return (converter, phoenix ? SettingCommunicationPort.PhoenixSettingPort : SettingCommunicationPort.PrintPort);
        }

        /// <summary>The kind of the data the native converter makes for Phoenix: EDPK when encrypted (with the device password, or an EDPK it cannot open).</summary>
        internal static BrDPKSettingType GetDPKSettingType(SettingData data)
        {
            if (!string.IsNullOrEmpty(data.PackageEncryptPassword) || data.Type == SettingData.DataType.EncryptedPackage && string.IsNullOrEmpty(data.PackageDecryptPassword))
            {
                return BrDPKSettingType.EDPK;
            }
            return data.Type == SettingData.DataType.PlainJson ? BrDPKSettingType.JSON : BrDPKSettingType.DPK;
        }

        /// <summary>A big-endian signed integer of 1 to 4 bytes.</summary>
        public static int ByteArrayToInteger(byte[] bytes)
        {
            int value = (sbyte)bytes[0];
            foreach (var b in bytes.Skip(1))
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
