/*
 * Tests the static vendor table and the rule order of ClassifyDevice. Each row of the theory holds
 * open ports, a vendor and a hostname, any of which may be null or empty, and names the single
 * category expected back.
 */
using System.Collections.Generic;
using Intune.Shared;
using Xunit;

namespace Security.Tests
{
    public class RangerClassifierTests
    {
        [Fact]
        public void KnownOuis_LookupIgnoresCase()
        {
            // Keys are dash-separated; the same prefix written with colons is not a key.
            Assert.Equal("Raspberry Pi", RangerClassifier.KnownOuis["b8-27-eb"]);
            Assert.False(RangerClassifier.KnownOuis.ContainsKey("B8:27:EB"));
        }

        /// <summary>
        /// Pairs of rows show the order: port 554 gives Printer with an HP vendor but IoT without
        /// it; MikroTik wins over an "srv-" hostname; 445 with 88 is Server but 445 alone is
        /// Workstation; 22 with 443 is Server but 22 alone is Unknown.
        /// </summary>
        [Theory]
        [InlineData(new[] { 9100 }, null, "host", "Printer")]
        [InlineData(new[] { 554 }, "HP Inc.", null, "Printer")]
        [InlineData(new[] { 554 }, null, "cam", "IoT")]
        [InlineData(new int[0], "MikroTik", "srv-edge", "NetworkDevice")]
        [InlineData(new[] { 445, 88 }, null, "host", "Server")]
        [InlineData(new[] { 22, 443 }, null, "host", "Server")]
        [InlineData(new int[0], null, "DB-01", "Server")]
        [InlineData(new[] { 445 }, null, "host", "Workstation")]
        [InlineData(new[] { 22 }, null, "host", "Unknown")]
        public void ClassifyDevice_FirstMatchingRuleWins(int[] ports, string? vendor, string? hostname, string expected)
        {
            Assert.Equal(expected, RangerClassifier.ClassifyDevice(new List<int>(ports), vendor, hostname));
        }
    }
}
