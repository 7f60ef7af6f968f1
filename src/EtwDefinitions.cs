/*
 * Two plain data holders with no behaviour. The first is a process node with parent and child pid
 * links. The second is an alert describing a terminated process tree. An alert defaults to a fresh
 * 32-hex-digit id, CRITICAL severity, the tree-kill action name and the current UTC time, so a
 * sender only sets what differs.
 */
using System;
using System.Collections.Generic;

namespace Intune.Shared
{
    public class EtwProcessNode
    {
        public int ProcessId { get; set; }
        public int ParentProcessId { get; set; }
        public string ProcessName { get; set; } = "";
        public string CommandLine { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public string? UserSid { get; set; }
        public DateTime StartTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Only child pids are stored, not node references. Nothing here keeps this list consistent
        /// with the children's ParentProcessId values.
        /// </summary>
        public List<int> ChildrenPids { get; set; } = new List<int>();
    }

    public class EtwStorylineAlert
    {
        public string AlertId { get; set; } = Guid.NewGuid().ToString("N");
        public string DeviceId { get; set; } = "";
        public string Hostname { get; set; } = "";
        public string Username { get; set; } = "";
        public string RuleId { get; set; } = "";
        public string RuleName { get; set; } = "";
        public string Severity { get; set; } = "CRITICAL";
        public int RootPid { get; set; }
        public string RootProcessName { get; set; } = "";
        public string RootCommandLine { get; set; } = "";
        public List<int> TerminatedPids { get; set; } = new List<int>();
        public List<string> TerminatedProcessNames { get; set; } = new List<string>();
        public string ActionTaken { get; set; } = "KILL_STORYLINE_TREE";
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public string Details { get; set; } = "";
    }
}
