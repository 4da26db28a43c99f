using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>
    /// Writes time-stamped log lines to a file; safe from parallel tasks.
    /// </summary>
    public class SettingLogger
    {
        public enum LogLevel
        {
            Trace,
            Debug,
            Information,
            Error
        }

        public enum OutputTarget
        {
            FILE
        }

        public class LogOutput
        {
            public OutputTarget Target { get; set; }
            public string OutputFile { get; set; }
        }

        public class LogOption
        {
            public LogOutput Output { get; set; }
            public bool WithDateTime { get; set; }
            public LogLevel Level { get; set; }
        }

        /// <summary>
        /// Keeps the lines of one session (device), to be written as one block by <see cref="WriteObject"/>.
        /// </summary>
        public class SessionRecorder
        {
            private readonly List<string> _lines = new List<string>();

            /// <summary>The level the whole block is written at.</summary>
            public LogLevel OutputLevel { get; set; } = LogLevel.Information;

            public void RecordLine(LogLevel level, string line)
            {
                lock (_lines)
                {
                    _lines.Add($"[{level}] {line}");
                }
            }

            internal string[] Lines
            {
                get
                {
                    lock (_lines)
                    {
                        return _lines.ToArray();
                    }
                }
            }
        }

        private static readonly AsyncLock _fileLock = new AsyncLock();

        private readonly LogOption _option;
        private readonly bool _writeToConsole;

        /// <summary>The default logger; it has no output.</summary>
        public static SettingLogger Instance { get; } = new SettingLogger(null, false);

        private SettingLogger(LogOption option, bool writeToConsole)
        {
            _option = option;
            _writeToConsole = writeToConsole;
        }

        /// <summary>A logger of its own output (a device's debug log, a batch log).</summary>
        public static SettingLogger CreatePartialLogger(LogOption option, bool writeToConsole)
        {
            return new SettingLogger(option, writeToConsole);
        }

        public Task WriteLine(LogLevel level, string message)
        {
            if (_option == null || level < _option.Level)
            {
                return Task.CompletedTask;
            }
            return Append(new[] { $"[{level}] {message}" });
        }

        public Task WriteBaseInformation()
        {
            var version = typeof(SettingLogger).Assembly.GetName().Version;
            return Append(new[] { $"DeployLib {version}, {RuntimeInformation.OSDescription}, {RuntimeInformation.FrameworkDescription}, {DateTime.Now:yyyy/MM/dd HH:mm:ss}" });
        }

        public Task WriteObject(LogLevel level, SessionRecorder recorder)
        {
            if (_option == null || recorder.OutputLevel < _option.Level)
            {
                return Task.CompletedTask;
            }
            return Append(recorder.Lines);
        }

        private async Task Append(string[] lines)
        {
            if (_option?.Output?.OutputFile == null)
            {
                return;
            }
            var prefix = _option.WithDateTime ? DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") : string.Empty;
            var text = string.Concat(lines.Select(l => prefix + l + System.Environment.NewLine));
            if (_writeToConsole)
            {
                Console.Write(text);
            }
            using (await _fileLock.LockAsync().ConfigureAwait(false))
            {
                File.AppendAllText(_option.Output.OutputFile, text, Encoding.UTF8);
            }
        }
    }
}
