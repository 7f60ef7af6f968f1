/*
 * Checks that the shared contract types keep every value and default through System.Text.Json.
 * RoundTrip serializes a value, reads it back and serializes the copy again, so any property lost
 * or changed on the way makes the two JSON strings differ. The single test then checks defaults
 * the contracts set themselves: a hostname, an action name, a generated alert id, a null directory
 * and a status.
 */
using System.Collections.Generic;
using System.Text.Json;
using Intune.Shared;
using Xunit;

namespace Security.Tests
{
    public class ContractTests
    {
        /// <summary>
        /// Comparing the first and second JSON text, not the objects, catches a dropped or altered
        /// property without the contracts needing their own equality.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            string json = JsonSerializer.Serialize(value);
            T copy = JsonSerializer.Deserialize<T>(json)!;
            Assert.Equal(json, JsonSerializer.Serialize(copy));
            return copy;
        }

        [Fact]
        public void Contracts_SurviveJsonRoundTripWithDefaults()
        {
            var report = RoundTrip(new RangerScanReport
            {
                Subnet = "192.0.2.0/24",
                TotalDevicesFound = 1,
                Devices = { new RangerDiscoveredDevice { IpAddress = "192.0.2.7", OpenPorts = new List<int> { 9100 } } }
            });
            // Hostname was never set, so this is the default it starts with, kept through the
            // round trip.
            Assert.Equal("Bilinmeyen Cihaz", report.Devices[0].Hostname);
            Assert.Equal(9100, Assert.Single(report.Devices[0].OpenPorts));

            // Neither ActionTaken nor AlertId is set here, so both come from the type's own
            // initializers; AlertId holds 32 characters.
            var alert = RoundTrip(new EtwStorylineAlert { RootPid = 42, TerminatedPids = { 42, 43 } });
            Assert.Equal("KILL_STORYLINE_TREE", alert.ActionTaken);
            Assert.Equal(32, alert.AlertId.Length);

            // TargetDirectory stays null when only StorylineId is given.
            Assert.Null(RoundTrip(new RollbackCommandPayload { StorylineId = "STL-A" }).TargetDirectory);
            Assert.Equal("SUCCESS", RoundTrip(new RollbackResultPayload { RestoredFiles = { "a.docx" } }).Status);
        }
    }
}
