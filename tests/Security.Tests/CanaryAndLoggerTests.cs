/*
 * Canary decoys and the diagnostics log, each on a temporary folder removed afterwards. The log
 * tests share DiagnosticLogger's static path, so they stay in this one class and run in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intune.Shared;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test runs on a new instance, so each gets its own folder; the folder is not created
    /// here, and tests that need it create it themselves.
    /// </summary>
    public class CanaryAndLoggerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Log writes under a "logs" subfolder that no test creates before calling Log, so Log is
        /// expected to create missing directories.
        /// </summary>
        public CanaryAndLoggerTests() => DiagnosticLogger.LogFilePath = Path.Combine(_folder, "logs", "diagnostics.jsonl");

        public void Dispose()
        {
            // Clears the static path so code run after this test does not write into the folder
            // deleted below.
            DiagnosticLogger.LogFilePath = null!;
            // The missing-file test never creates the folder, hence the existence check.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void DeployCanaries_WritesHeaderDecoysAndKeepsExistingOnes()
        {
            Directory.CreateDirectory(_folder);
            // A decoy name already present with user content, to show deployment leaves it alone.
            string kept = Path.Combine(_folder, CanaryDefinitions.CanaryFileNames[1]);
            File.WriteAllText(kept, "user data");

            // Deploying into a "new" subfolder that does not exist yet; the reads below expect the
            // call to create it.
            CanaryDefinitions.DeployCanariesToFolder(Path.Combine(_folder, "new"));
            CanaryDefinitions.DeployCanariesToFolder(_folder);

            foreach (string name in CanaryDefinitions.CanaryFileNames)
                Assert.Equal(CanaryDefinitions.CanaryTokenHeader, File.ReadAllText(Path.Combine(_folder, "new", name)));
            Assert.Equal("user data", File.ReadAllText(kept));
            // Missing decoys are still added to a folder that already holds one of them.
            Assert.Equal(CanaryDefinitions.CanaryTokenHeader, File.ReadAllText(Path.Combine(_folder, CanaryDefinitions.CanaryFileNames[0])));
        }

        [Fact]
        public void Log_AppendsJsonLinesAndRecentEntriesReturnsLastOldestFirst()
        {
            DiagnosticLogger.Log("Test", DiagnosticLevel.Info, "First", "one");
            DiagnosticLogger.Log("Test", DiagnosticLevel.Warn, "Second", "two");
            // A malformed line between valid entries; the four-line count below shows one JSON
            // object per line.
            File.AppendAllText(DiagnosticLogger.LogFilePath, "not json" + Environment.NewLine);
            DiagnosticLogger.Log("Test", DiagnosticLevel.TamperAlert, "Third", "three", new Dictionary<string, object> { ["file"] = "a.docx" });

            Assert.Equal(4, File.ReadAllLines(DiagnosticLogger.LogFilePath).Length);
            // Asking for 3 takes the last three lines, Second, "not json" and Third; the bad line
            // is skipped, leaving two entries, oldest first.
            var entries = DiagnosticLogger.GetRecentEntries(3);
            Assert.Equal(new[] { "Second", "Third" }, entries.Select(e => e.Event));
            Assert.Equal(new[] { "WARN", "TAMPERALERT" }, entries.Select(e => e.Level));
            // Compared through ToString, since the read-back detail value need not be a string.
            Assert.Equal("a.docx", entries[1].Details!["file"].ToString());
            // ProcessId is filled in by Log with the writing process's id.
            Assert.Equal(Environment.ProcessId, entries[1].ProcessId);
        }

        [Fact]
        public void GetRecentEntries_MissingFileGivesEmptyList()
        {
            // The constructor only sets the path, so no file exists here.
            Assert.Empty(DiagnosticLogger.GetRecentEntries());
        }

        [Fact]
        public void Log_MovesFileOver5MiBToBackupBeforeWriting()
        {
            string path = DiagnosticLogger.LogFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path + ".1", "older backup");
            // 5 MiB plus one byte, 5,242,881, is just over the rotation limit.
            File.WriteAllText(path, new string('x', 5 * 1024 * 1024 + 1));

            DiagnosticLogger.Log("Test", DiagnosticLevel.Error, "AfterRotation", "new file");

            // The backup now has the large file's length, so the earlier backup was replaced.
            Assert.Equal(5 * 1024 * 1024 + 1, new FileInfo(path + ".1").Length);
            Assert.Equal("AfterRotation", Assert.Single(DiagnosticLogger.GetRecentEntries()).Event);
        }
    }
}
