/*
 * Holds a file reference for a JSON schema; the constructor takes a schema and optional path but
 * sets nothing.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeployLib
{
    public class DeviceSettingEditor
    {
        private FileInfo _jsonSchema;

        public DeviceSettingEditor(string jsonSchema, string jsonPath = null)
        {
        }
    }
}
