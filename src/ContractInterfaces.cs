/*
 * Interfaces describing commands, per-device security policy, heartbeat telemetry and security
 * events. Every member is a settable property with no behaviour, so implementing classes are plain
 * data objects that serializers can fill and read.
 */
using System;
using System.Collections.Generic;

namespace Intune.Shared
{
    public interface IAgentCommand
    {
        string Id { get; set; }
        string Action { get; set; }
        string? Command { get; set; }
        DateTime CreatedAt { get; set; }
    }

    public interface IDeviceSecurityPolicy
    {
        bool UsbBlocked { get; set; }
        bool UsbReadOnly { get; set; }
        bool InstallApprovalRequired { get; set; }
        List<string> BlockedWebsites { get; set; }
    }

    public interface IHeartbeatTelemetry
    {
        string DeviceId { get; set; }
        string Hostname { get; set; }
        string Username { get; set; }
        string AgentVersion { get; set; }
        double RamTotalGb { get; set; }
        double RamUsagePercent { get; set; }
        double DiskTotalGb { get; set; }
        double DiskFreeGb { get; set; }
    }

    public interface ISiemSecurityEvent
    {
        string DeviceId { get; set; }
        string Channel { get; set; }
        int EventId { get; set; }
        string Message { get; set; }
        DateTime Timestamp { get; set; }
        bool IsAttackAlert { get; set; }
    }
}
