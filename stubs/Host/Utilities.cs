// Stand-in for the host maker's plug-in utilities (namespace AutoMate.Plugins.Utilities): command
// line splitting, a time-limited repeater, registry and parameter helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace AutoMate.Plugins.Utilities
{
    /// <summary>A command line split into the program to start and its arguments.</summary>
    public class CommandLine
    {
        public string FilePath { get; }
        public string Arguments { get; }

        /// <summary>
        /// A quoted first part is the program. Unquoted, the shortest part up to a space that names an
        /// existing file is (a path may hold spaces), else the first word. A relative program is taken
        /// from defaultFolder when it is there. As explorer, the whole line is given to explorer.exe.
        /// </summary>
        public CommandLine(string file, string defaultFolder, bool asExplorer)
        {
            if (string.IsNullOrWhiteSpace(file))
                throw new ArgumentException("No command line given.", nameof(file));
            file = file.Trim();
            if (asExplorer)
            {
                FilePath = "explorer.exe";
                Arguments = file;
                return;
            }

            int end;
            if (file.StartsWith("\""))
            {
                end = file.IndexOf('"', 1);
                FilePath = file.Substring(1, (end < 0 ? file.Length : end) - 1);
                end = end < 0 ? file.Length : end + 1;
            }
            else
            {
                end = file.IndexOf(' ');
                while (end >= 0 && !File.Exists(InFolder(file.Substring(0, end), defaultFolder)))
                    end = file.IndexOf(' ', end + 1);
                if (end < 0 && !File.Exists(InFolder(file, defaultFolder)))
                    end = file.IndexOf(' ');
                if (end < 0)
                    end = file.Length;
                FilePath = file.Substring(0, end);
            }
            FilePath = InFolder(FilePath, defaultFolder);
            Arguments = file.Substring(end).Trim();
        }

        private static string InFolder(string path, string folder)
        {
            if (string.IsNullOrEmpty(folder) || Path.IsPathRooted(path))
                return path;
            var inFolder = Path.Combine(folder, path);
            return File.Exists(inFolder) ? inFolder : path;
        }
    }

    /// <summary>Repeats a check at an interval until its answer changes or a time limit passes.</summary>
    public class TimeConstrainedRepeater
    {
        private readonly TimeSpan interval;
        private readonly TimeSpan timeout;

        public bool TimeoutExceeded { get; private set; }

        public TimeConstrainedRepeater(TimeSpan interval) : this(interval, TimeSpan.MaxValue)
        {
        }

        public TimeConstrainedRepeater(TimeSpan interval, TimeSpan timeout)
        {
            this.interval = interval;
            this.timeout = timeout;
        }

        /// <summary>Calls check while it answers repeatWhile; past the time limit it stops with TimeoutExceeded.</summary>
        public void DoWhile(Func<bool> check, bool repeatWhile)
        {
            TimeoutExceeded = false;
            var watch = Stopwatch.StartNew();
            while (check() == repeatWhile)
            {
                var left = timeout - watch.Elapsed;
                if (left <= TimeSpan.Zero)
                {
                    TimeoutExceeded = true;
                    return;
                }
                Thread.Sleep(left < interval ? left : interval);
            }
        }
    }

    public static class RegistryKeyExtensions
    {
        /// <summary>The default (unnamed) value of the subkey, or null when the key or value is missing.</summary>
        public static object GetDefaultValue(this RegistryKey key, string subKey)
        {
            using (var sub = key.OpenSubKey(subKey))
                return sub?.GetValue(string.Empty);
        }
    }

    public static class ParameterExtensions
    {
        /// <summary>The enum member a parameter names (any case, or its number); the default when empty.</summary>
        public static T GetFromParameter<T>(this string value) where T : struct
        {
            return string.IsNullOrWhiteSpace(value) ? default(T) : (T)Enum.Parse(typeof(T), value.Trim(), true);
        }
    }
}
