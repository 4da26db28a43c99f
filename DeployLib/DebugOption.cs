using Newtonsoft.Json;

namespace DeployLib
{
	/// <summary>
	/// デバック設定
	/// </summary>
	public class DebugOption
	{
		/// <summary>
		/// ログレベル
		/// </summary>
		[JsonProperty("log_level")]

		public int LogLevel { get; set; }

		[JsonProperty("dump_raw_data")]
		public bool DumpRawData { get; set; }

		[JsonProperty("output_path")]
		public string Output { get; set; }
	}
}
