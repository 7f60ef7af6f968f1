/*
 * Groups processes into storylines. A process whose parent is already recorded joins the parent's
 * storyline; otherwise it starts a new one with a fresh "STL-" id. Two static maps hold the state:
 * pid to node, and storyline id to its set of pids. One lock guards map updates and set reads, and
 * each node's touched-file list is guarded by locking that list. Callers record processes as they
 * start, attach file paths to them, and later collect a storyline's files or kill all of its
 * processes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Intune.Shared
{
    /// <summary>
    /// ProcessGuid tells apart different processes that reuse the same pid. It is the first 12 hex
    /// digits of a new Guid.
    /// </summary>
    public class StorylineNodeDto
    {
        public int ProcessId { get; set; }
        public string ProcessGuid { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 12);
        public int ParentProcessId { get; set; }
        public string ParentProcessGuid { get; set; } = "";
        public string StorylineId { get; set; } = "";
        public string ProcessName { get; set; } = "";
        public string CommandLine { get; set; } = "";
        public string? ImagePath { get; set; }
        public DateTime StartTime { get; set; } = DateTime.UtcNow;
        public bool IsTerminated { get; set; }
        public List<string> TouchedFilePaths { get; set; } = new List<string>();
    }

    public class StorylineKillResult
    {
        public string StorylineId { get; set; } = "";
        public List<int> TerminatedPids { get; set; } = new List<int>();
        public List<string> ProcessNames { get; set; } = new List<string>();
        public int TerminatedProcessCount { get; set; }
        public bool Success { get; set; } = true;
        public string Reason { get; set; } = "";
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }

    public static class StorylineManager
    {
        private static readonly ConcurrentDictionary<int, StorylineNodeDto> _activeNodes = new ConcurrentDictionary<int, StorylineNodeDto>();
        private static readonly ConcurrentDictionary<string, HashSet<int>> _storylineMap = new ConcurrentDictionary<string, HashSet<int>>();
        private static readonly object _lock = new object();

        /// <summary>
        /// A pid of zero or less gets a detached node that is not stored and has an empty storyline
        /// id.
        /// </summary>
        public static StorylineNodeDto RecordProcess(int pid, string processName, string commandLine, int parentPid, string? imagePath = null)
        {
            if (pid <= 0) return new StorylineNodeDto { ProcessId = pid, ProcessName = processName };

            lock (_lock)
            {
                string resolvedStorylineId;
                string parentGuid = "";

                // The parent must already be in the node map. A parent that was never recorded, or
                // was pruned, makes the child start a new storyline. Example: pid 100 starts
                // STL-A, pid 200 with parent 100 joins STL-A, and pid 300 with parent 200 also
                // joins STL-A.
                if (parentPid > 0 && _activeNodes.TryGetValue(parentPid, out var parentNode))
                {
                    resolvedStorylineId = parentNode.StorylineId;
                    parentGuid = parentNode.ProcessGuid;
                }
                else
                {
                    resolvedStorylineId = "STL-" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
                }

                var node = new StorylineNodeDto
                {
                    ProcessId = pid,
                    ProcessGuid = Guid.NewGuid().ToString("N").Substring(0, 12),
                    ParentProcessId = parentPid,
                    ParentProcessGuid = parentGuid,
                    StorylineId = resolvedStorylineId,
                    ProcessName = processName,
                    CommandLine = commandLine ?? "",
                    ImagePath = imagePath,
                    StartTime = DateTime.UtcNow
                };

                // Recording the same pid again replaces its node and drops the pid from its old storyline.
                if (_activeNodes.TryGetValue(pid, out var oldNode) && _storylineMap.TryGetValue(oldNode.StorylineId, out var oldSet)) oldSet.Remove(pid);
                _activeNodes[pid] = node;

                if (!_storylineMap.TryGetValue(resolvedStorylineId, out var set))
                {
                    set = new HashSet<int>();
                    _storylineMap[resolvedStorylineId] = set;
                }
                set.Add(pid);

                // Once more than 1500 nodes are held, cleanup runs inside the lock on the
                // recording thread. It queries every held process and removes at most 500 exited
                // entries per call.
                if (_activeNodes.Count > 1500) CleanTerminatedProcesses();
                return node;
            }
        }

        /// <summary>
        /// An unrecorded pid gets the id "STL-ROOT-&lt;pid&gt;". No map holds that id, so killing
        /// or collecting by it finds no processes.
        /// </summary>
        public static string GetStorylineId(int pid)
        {
            if (_activeNodes.TryGetValue(pid, out var node)) return node.StorylineId;
            return "STL-ROOT-" + pid;
        }

        /// <summary>
        /// Paths for unrecorded pids are dropped. The duplicate check here is case-sensitive, while
        /// GetTouchedFilesForStoryline merges paths ignoring case.
        /// </summary>
        public static void RecordTouchedFile(int pid, string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return;
            if (_activeNodes.TryGetValue(pid, out var node))
            {
                lock (node.TouchedFilePaths)
                {
                    if (!node.TouchedFilePaths.Contains(filePath)) node.TouchedFilePaths.Add(filePath);
                }
            }
        }

        /// <summary>
        /// The pid set is copied under the lock, then the kills happen outside it. Members recorded
        /// during the kill are therefore not included. Success ends true even when nothing was
        /// killed; only a blank id gives false.
        /// </summary>
        public static StorylineKillResult KillStorylineTree(string storylineId, string reason)
        {
            var result = new StorylineKillResult { StorylineId = storylineId, Reason = reason, Timestamp = DateTime.UtcNow };
            if (string.IsNullOrWhiteSpace(storylineId)) { result.Success = false; return result; }

            List<int> orderedPids;
            lock (_lock)
            {
                orderedPids = _storylineMap.TryGetValue(storylineId, out var set) ? set.ToList() : new List<int>();
            }

            Console.WriteLine($"[Storyline] ⚡ Kill Storyline Tree tetiklendi! StorylineId: '{storylineId}', Hedef Süreç Sayısı: {orderedPids.Count}");

            foreach (int pid in orderedPids)
            {
                // Pids up to 4 and this process are skipped. Below, processes whose names contain
                // the agent or watchdog names are skipped too, so the agent never kills itself.
                if (pid <= 4 || pid == Environment.ProcessId) continue;
                try
                {
                    using var p = Process.GetProcessById(pid);
                    string pName = p.ProcessName;

                    if (pName.Contains("IntuneAgent", StringComparison.OrdinalIgnoreCase) ||
                        pName.Contains("IntuneWatchdog", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Kill(true) also ends descendants. Those that are not in the set do not
                    // appear in the result lists.
                    p.Kill(true);
                    result.TerminatedPids.Add(pid);
                    result.ProcessNames.Add(pName);
                    result.TerminatedProcessCount++;

                    if (_activeNodes.TryGetValue(pid, out var node)) node.IsTerminated = true;
                    Console.WriteLine($"[Storyline] 🛑 Atomik Süreç Sonlandırıldı: PID {pid} ({pName}) -> Neden: {reason}");
                }
                catch (ArgumentException) { }
                catch (Exception ex) { Console.WriteLine($"[Storyline] PID {pid} kapatılırken istisna: {ex.Message}"); }
            }
            result.Success = true;
            return result;
        }

        /// <summary>
        /// Builds the union of touched files over the storyline's nodes that are still held,
        /// merging paths that differ only in case. Nodes already pruned add nothing. The order of
        /// the returned list is not defined.
        /// </summary>
        public static List<string> GetTouchedFilesForStoryline(string storylineId)
        {
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            lock (_lock)
            {
                if (_storylineMap.TryGetValue(storylineId, out var set))
                {
                    foreach (int pid in set)
                    {
                        if (_activeNodes.TryGetValue(pid, out var node))
                        {
                            lock (node.TouchedFilePaths)
                            {
                                foreach (var p in node.TouchedFilePaths) files.Add(p);
                            }
                        }
                    }
                }
            }
            return files.ToList();
        }

        /// <summary>
        /// A pid counts as exited if HasExited is true or if any exception occurs while checking
        /// it. A pruned pid also leaves its storyline set, so a later process reusing it is not
        /// counted there.
        /// </summary>
        private static void CleanTerminatedProcesses()
        {
            var terminated = new List<int>();
            foreach (var kvp in _activeNodes)
            {
                try
                {
                    using var proc = Process.GetProcessById(kvp.Key);
                    if (proc.HasExited) terminated.Add(kvp.Key);
                }
                catch { terminated.Add(kvp.Key); }
            }
            foreach (var pid in terminated.Take(500))
                if (_activeNodes.TryRemove(pid, out var node) && _storylineMap.TryGetValue(node.StorylineId, out var set)) set.Remove(pid);
        }
    }
}
