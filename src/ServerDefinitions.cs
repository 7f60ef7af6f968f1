/*
 * Data contracts for rollback commands and results and for network scan reports, with defaults but
 * no logic. A rollback command can name a storyline, a target directory or a snapshot id, all
 * optional, and carries a default reason text. Its result defaults to status SUCCESS and the
 * current UTC time. A discovered device defaults to placeholder hostname and vendor text and the
 * type "Workstation".
 */
using System;
using System.Collections.Generic;

namespace Intune.Shared
{
    public class RollbackCommandPayload
    {
        public string DeviceId { get; set; } = "";
        public string? StorylineId { get; set; }
        public string? TargetDirectory { get; set; }
        public string Reason { get; set; } = "Ransomware / Malicious File Encryption Rollback";
        public string? SpecificSnapshotId { get; set; }
    }

    public class RollbackResultPayload
    {
        public string DeviceId { get; set; } = "";
        public int RestoredFilesCount { get; set; }
        public int DeletedMaliciousCount { get; set; }
        public string Status { get; set; } = "SUCCESS";
        public List<string> RestoredFiles { get; set; } = new List<string>();
        public List<string> CleanedFiles { get; set; } = new List<string>();
        public string SnapshotUsed { get; set; } = "";
        public string Message { get; set; } = "";
        public DateTime ExecutedAt { get; set; } = DateTime.UtcNow;
    }

    /// <summary>
    /// The "Workstation" default differs from ClassifyDevice, which returns "Unknown" when no rule
    /// matches. The default remains only if the classifier result is never assigned.
    /// </summary>
    public class RangerDiscoveredDevice
    {
        public string IpAddress { get; set; } = "";
        public string MacAddress { get; set; } = "";
        public string Hostname { get; set; } = "Bilinmeyen Cihaz";
        public string Vendor { get; set; } = "Bilinmeyen Üretici";
        public string DeviceType { get; set; } = "Workstation";
        public List<int> OpenPorts { get; set; } = new List<int>();
        public DateTime FirstSeen { get; set; } = DateTime.UtcNow;
        public DateTime LastSeen { get; set; } = DateTime.UtcNow;
        public bool HasIntuneAgent { get; set; }
    }

    /// <summary>
    /// TotalDevicesFound and UnmanagedDevicesCount are set independently of Devices. Nothing here
    /// keeps them equal to the list count or to the number of devices without an agent.
    /// </summary>
    public class RangerScanReport
    {
        public string DeviceId { get; set; } = "";
        public string ScannerHostname { get; set; } = "";
        public string Subnet { get; set; } = "";
        public int TotalDevicesFound { get; set; }
        public int UnmanagedDevicesCount { get; set; }
        public DateTime ScanCompletedAt { get; set; } = DateTime.UtcNow;
        public List<RangerDiscoveredDevice> Devices { get; set; } = new List<RangerDiscoveredDevice>();
    }
}
