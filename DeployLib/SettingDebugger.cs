/*
 * Writes debug logs and raw data dumps into timestamped folders, one for the whole application and
 * one per registered device. Setup stores the option and clears the shared instance, so the next
 * Instance access builds the application-wide debugger with that option. RegisterDebuggerForDevice
 * adds per-device debuggers to the instance it is called on, and the indexer falls back to the
 * shared instance for unknown devices. With no option set, no logger or output folder is created
 * and dumping stays off, so WriteLine and the dump methods return without writing. WriteLine
 * writes the logger's base information once, before the first message.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DeployLib
{
	public class SettingDebugger
	{
		private static readonly string LOG_FILE_NAME = "debug.log";
		private static SettingDebugger _instance = null;
		private static DebugOption _option = null;
		
		private SettingLogger _logger;
		/// <summary>
		/// Per-device debuggers, filled only while an option is set; each owns its own log folder
		/// and logger.
		/// </summary>
		private Dictionary<DeviceProfile, SettingDebugger> _debuggers = new Dictionary<DeviceProfile, SettingDebugger>();
		private string _outputPath;
		private bool _dumpRawData;

		private object _lockObj = new object();
		private bool _initialized;
		private Task _initialTask;
		private AsyncLock _asyncLock = new AsyncLock();

		public static SettingDebugger Instance
		{
			get
			{
				// Built lazily with whatever option Setup last stored, possibly null, in which
				// case the instance never logs.
				_instance = _instance ?? new SettingDebugger(_option);
				return _instance;
			}
		}

		public SettingDebugger this[DeviceProfile device]
		{
			get
			{
				// Falls back to the shared instance when no option is set, the device is null or
				// it was never registered.
				if (_option != null && device != null && _debuggers.ContainsKey(device))
				{
					return _debuggers[device];
				}
				return _instance;
			}
		}

		public static void Setup(DebugOption option)
		{
			_option = option;
			// Clearing the instance makes the next Instance access rebuild it with the new option.
			_instance = null;
		}

		public void RegisterDebuggerForDevice(DeviceProfile device)
		{
			if (_option == null)
			{
				return;
			}
			// Registering again replaces the old debugger, and the new one gets a fresh
			// timestamped folder.
			if (_debuggers.ContainsKey(device))
			{
				_debuggers.Remove(device);
			}
			_debuggers.Add(device, new SettingDebugger(_option, device));
		}

		/// <summary>
		/// Initialize with logging level before log output.
		/// </summary>
		private SettingDebugger(DebugOption debugOption, DeviceProfile device = null)
		{
			if (debugOption != null)
			{
				// The model name is part of the folder name, so the profile is refreshed
				// synchronously when the name is missing.
				if (string.IsNullOrEmpty(device?.ModelName))
				{
					device?.Update().Wait();
				}

				// Creates the output folder on disk, so building a debugger with an option always
				// leaves a folder behind.
				_outputPath = MakeOutputPath(debugOption, device);
				var log = new SettingLogger.LogOption();
				log.WithDateTime = true;
				log.Level = ConvertToLogLevel(debugOption.LogLevel);
				log.Output = new SettingLogger.LogOutput() { OutputFile = Path.Combine(_outputPath, LOG_FILE_NAME) };

				log.Output.Target = SettingLogger.OutputTarget.FILE;
				_logger = SettingLogger.CreatePartialLogger(log, false);
				_dumpRawData = debugOption.DumpRawData;
			}
		}

		private static SettingLogger.LogLevel ConvertToLogLevel(int level)
		{
			var retLv = SettingLogger.LogLevel.Information;
			// A level that matches no enum member keeps Information; for example, 99 maps to
			// Information.
			foreach (SettingLogger.LogLevel lv in Enum.GetValues(typeof(SettingLogger.LogLevel)))
			{
				if ((int)lv == level)
				{
					retLv = lv;
				}
			}
			return retLv;
		}

		private static string MakeOutputPath(DebugOption debugOption, DeviceProfile device)
		{
			// Example: base "debug", manufacturer "Foo", model "Foo P100", node name "node1",
			// serial "S1" gives debug/P100_node1_S1/ followed by a yyyyMMdd_HHmmss folder.
			var baseDir = debugOption.Output ?? "debug";
			var logDir = string.Empty;
			if (device != null)
			{
				var logDirBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(device.ModelName))
				{
					// Model name with adjustment...
					logDirBuilder.Append(MakeModelNameWithoutVendorName(device));
					logDirBuilder.Append("_");
				}
				// Use connection type node name, IP address, MAC address or Network+TBD.
				logDirBuilder.Append(GetInterfaceInfo(device));
				if (!string.IsNullOrEmpty(device.SerialNumber))
				{
					logDirBuilder.Append("_");
					logDirBuilder.Append(device.SerialNumber);
				}
				logDir = logDirBuilder.ToString();
			}
			else
			{
				logDir = "AppLog";
			}

			// Obtain date and time for file name.
			var dateTime = string.Empty;
			{
				var date = DateTime.Now;
				var dateTimeBuilder = new StringBuilder();
				// Local time to the second, so two debuggers for the same device made within one
				// second share a folder.
				dateTimeBuilder.AppendFormat("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
					date.Year,
					date.Month,
					date.Day,
					date.Hour,
					date.Minute,
					date.Second);
				dateTime = dateTimeBuilder.ToString();
			}

			var outputDir = Path.Combine(baseDir, logDir, dateTime);
			if (!Directory.Exists(outputDir))
			{
				Directory.CreateDirectory(outputDir);
			}
			return outputDir;
		}

		private static string GetInterfaceInfo(DeviceProfile devProf)
		{
			string retInfo = string.Empty;
			// USB wins outright; otherwise the node name, IP address and MAC address are tried in
			// that order, then "Network".
			if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
			{
				retInfo = "USB";
			}
			else if (!string.IsNullOrEmpty(devProf.Interface.NodeName))
			{
				retInfo = devProf.Interface.NodeName;
			}
			else if (!string.IsNullOrEmpty(devProf.Interface.IPAddress))
			{
				retInfo = devProf.Interface.IPAddress;
			}
			else if (!string.IsNullOrEmpty(devProf.Interface.MACAddress))
			{
				// Colons are dropped so the MAC is usable in a path; for example, "AA:BB" becomes
				// "AABB".
				retInfo = string.Join(string.Empty, devProf.Interface.MACAddress.Split(':'));
			}
			else
			{
				retInfo = "Network";
			}
			return retInfo;
		}

		private static string MakeModelNameWithoutVendorName(DeviceProfile device)
		{
			var modelName = device.ModelName;
			var manufacturer = device.Manufacturer?.ToLower();
			if (!string.IsNullOrEmpty(manufacturer))
			{
				// Remove vendor name from device name.
				var iMan = modelName.ToLower().IndexOf(manufacturer);
				if (iMan >= 0)
				{
					modelName = modelName.Remove(iMan, manufacturer.Length);
				}
			}
			return modelName.Trim();
		}

		public async Task WriteLine(SettingLogger.LogLevel level, string message)
		{
			if (_logger != null) {
				await this.InitializeBaseInformation().ConfigureAwait(false);
				await _logger.WriteLine(level,message).ConfigureAwait(false); 
			}
		}

		private async Task InitializeBaseInformation()
		{
			using (await _asyncLock.LockAsync())
			{
				// The flag is checked under the async lock, so concurrent first writes put the
				// base information in the log only once.
				if (!_initialized)
				{
					await _logger.WriteBaseInformation().ConfigureAwait(false);
					_initialized = true;
				}
			}
		}

		public void DumpBytesArray(string fileName, byte[] data)
		{
			if (!_dumpRawData)
			{
				return;
			}
			if (data == null || data.Length == 0)
			{
				// A placeholder is written so that a dump file still appears for empty or null
				// data.
				data = Encoding.UTF8.GetBytes("### null data ###");
			}
			File.WriteAllBytes(Path.Combine(_outputPath, fileName), data);
		}

		public void DumpString(string fileName, string data)
		{
			if (!_dumpRawData)
			{
				return;
			}
			if (string.IsNullOrEmpty(data))
			{
				data = "### empty string ###";
			}
			File.WriteAllText(Path.Combine(_outputPath, fileName), data);
		}
	}
}
