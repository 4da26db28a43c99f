using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeployLib
{
    public static class SettingUtils
    {
        /// <summary>The folder under the temp path that holds the work directories.</summary>
        public const string WORKDIR_BASE = "DeployLib";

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
