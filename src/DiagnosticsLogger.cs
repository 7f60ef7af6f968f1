/*
 * Writes each diagnostic event twice: once as a tagged line on the console, and once as a JSON
 * object appended as a single line to a log file. It can also read the newest lines back as
 * entries. Log and GetRecentEntries share one static lock, so within this process a read never
 * overlaps a rotation or an append. The log path is resolved lazily and then cached. Before a
 * write, if the file is over 5 MiB it is renamed to a ".1" backup that replaces any earlier one.
 * Every failure is swallowed, so neither method throws to its caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Intune.Shared
{
    /// <summary>
    /// The file stores the level as upper-cased text, so TamperAlert is written as "TAMPERALERT".
    /// Entries read back carry that string, not this enum.
    /// </summary>
    public enum DiagnosticLevel
    {
        Info,
        Warn,
        Error,
        Critical,
        TamperAlert
    }

    /// <summary>
    /// One line of the log file. The attributes fix the short JSON keys, so renaming a C# property
    /// keeps the format, but changing an attribute stops older lines from filling that property.
    /// </summary>
    public class DiagnosticEntry
    {
        /// <summary>
        /// These initializers only show through when an entry is deserialized from a line that
        /// lacks the key. Log sets every property explicitly.
        /// </summary>
        [JsonPropertyName("ts")]
        public string TimestampUtc { get; set; } = DateTime.UtcNow.ToString("o");

        [JsonPropertyName("level")]
        public string Level { get; set; } = "INFO";

        [JsonPropertyName("src")]
        public string Source { get; set; } = "";

        [JsonPropertyName("event")]
        public string Event { get; set; } = "";

        [JsonPropertyName("msg")]
        public string Message { get; set; } = "";

        [JsonPropertyName("pid")]
        public int ProcessId { get; set; } = Environment.ProcessId;

        [JsonPropertyName("proc")]
        public string ProcessName { get; set; } = "";

        [JsonPropertyName("details")]
        public Dictionary<string, object>? Details { get; set; }
    }

    public static class DiagnosticLogger
    {
        private static readonly object _fileLock = new object();
        private static string? _logFilePath;
        /// <summary>
        /// Read once by the static constructor. If the process lookup throws, a fixed fallback name
        /// is used instead.
        /// </summary>
        private static readonly string _processName;

        static DiagnosticLogger()
        {
            try { _processName = Process.GetCurrentProcess().ProcessName; }
            catch { _processName = "IntuneProcess"; }
        }

        /// <summary>
        /// On the first read, the path is chosen and cached. It is the agent folder under
        /// ProgramData if that folder already exists, otherwise a file in the temp folder. The
        /// folder is only checked, never created here. Setting null makes the next read choose
        /// again.
        /// </summary>
        public static string LogFilePath
        {
            get
            {
                if (_logFilePath != null) return _logFilePath;
                string programData = @"C:\ProgramData\IntuneControlAgent";
                if (Directory.Exists(programData))
                {
                    _logFilePath = Path.Combine(programData, "diagnostics.jsonl");
                }
                else
                {
                    _logFilePath = Path.Combine(Path.GetTempPath(), "intune_diagnostics.jsonl");
                }
                return _logFilePath;
            }
            set => _logFilePath = value;
        }

        public static void Log(string source, DiagnosticLevel level, string eventName, string message, Dictionary<string, object>? details = null)
        {
            try
            {
                var entry = new DiagnosticEntry
                {
                    TimestampUtc = DateTime.UtcNow.ToString("o"),
                    Level = level.ToString().ToUpperInvariant(),
                    Source = source,
                    Event = eventName,
                    Message = message,
                    ProcessId = Environment.ProcessId,
                    ProcessName = _processName,
                    Details = details
                };

                string jsonLine = JsonSerializer.Serialize(entry);

                // The tag is used only for the console line; the file line carries the level name
                // instead.
                string emoji = level switch
                {
                    DiagnosticLevel.TamperAlert => "🚨 [TAMPER]",
                    DiagnosticLevel.Critical => "🔥 [CRITICAL]",
                    DiagnosticLevel.Error => "❌ [ERROR]",
                    DiagnosticLevel.Warn => "⚠\uFE0F [WARN]",
                    _ => "ℹ\uFE0F [INFO]",
                };
                Console.WriteLine($"{emoji} [{source}::{eventName}] {message}");

                // Directory creation, rotation and append happen under one lock, so two threads
                // cannot both rotate the file or write around each other's rename.
                lock (_fileLock)
                {
                    string filePath = LogFilePath;
                    string? dir = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // Rotation is checked before the append, so the live file can pass 5 MiB by
                    // one line. The delete comes first because File.Move fails when the target
                    // exists. Each step has its own catch, so the append still runs if either step
                    // fails.
                    if (File.Exists(filePath) && new FileInfo(filePath).Length > 5 * 1024 * 1024)
                    {
                        string backupPath = filePath + ".1";
                        try { File.Delete(backupPath); } catch { }
                        try { File.Move(filePath, backupPath); } catch { }
                    }

                    File.AppendAllText(filePath, jsonLine + Environment.NewLine);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns up to maxCount entries parsed from the last maxCount lines, oldest first. Blank
        /// and unparseable lines are skipped without replacement, so fewer can come back. A missing
        /// file gives an empty list, and a read error returns whatever was parsed so far.
        /// </summary>
        public static List<DiagnosticEntry> GetRecentEntries(int maxCount = 50)
        {
            var entries = new List<DiagnosticEntry>();
            try
            {
                lock (_fileLock)
                {
                    string filePath = LogFilePath;
                    if (!File.Exists(filePath)) return entries;

                    var lines = File.ReadLines(filePath);
                    // TakeLast streams the whole file but keeps only the final maxCount lines. A
                    // maxCount of zero or less yields nothing.
                    foreach (var line in lines.TakeLast(maxCount))
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        try
                        {
                            var entry = JsonSerializer.Deserialize<DiagnosticEntry>(line);
                            if (entry != null) entries.Add(entry);
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return entries;
        }
    }
}
