using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace LocalFirmUpdateTool.App.Model
{
	/// <summary>
	/// Debug log manager
	/// </summary>
	public class LogManager
    {
		/// <summary>
		/// Temporary directory name
		/// </summary>
		private const string TEMP_DIRECTORY_NAME = "LocalFirmUpdateTool";

		/// <summary>
		/// LogManager instance
		/// </summary>
		private static LogManager instance = null;

		/// <summary>
		/// Log is enabled
		/// </summary>
		private bool logEnabled = false;

		/// <summary>
		/// Output file path
		/// </summary>
		private string outputFilePath = null;

		/// <summary>
		/// LogManager instance
		/// </summary>
		public static LogManager Instance
		{
			// Created on first access, so EnableLog is read only once and later setting changes do
			// not switch logging on or off.
			get => instance ?? (instance = new LogManager());
		}

		/// <summary>
		/// constructor
		/// </summary>
		private LogManager()
		{
			this.logEnabled = Core.Settings.SettingManager.Instance.SettingFileData.EnableLog;

			// ログ出力が有効な場合のみ出力ファイルを設定する
			if (this.logEnabled)
			{
				string tempDirecPath = Path.Combine(Path.GetTempPath(), TEMP_DIRECTORY_NAME);
				if (!Directory.Exists(tempDirecPath))
				{
					Directory.CreateDirectory(tempDirecPath);
				}

				// One file per instance, named by a 14-digit timestamp to the second.
				this.outputFilePath = Path.Combine(
					tempDirecPath,
					DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
			}
		}

		/// <summary>
		/// Write log
		/// </summary>
		/// <param name="logText">log text.</param>
		public void WriteLog(string logText)
		{
			if (this.logEnabled)
			{
				// Write failures are swallowed so logging cannot interrupt the caller.
				try
				{
					// Opened in append mode and closed after each line, so each entry is flushed
					// before the next call.
					using (StreamWriter writer = new
						StreamWriter(this.outputFilePath, true, Encoding.GetEncoding("utf-8")))
					{
						writer.WriteLine(
							DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "\t"
							+ logText);
					}
				}
				catch
				{
					// ログ書き込みエラー
					;
				}
			}
		}
	}
}
