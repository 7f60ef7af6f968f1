/*
 * Maps MAC prefixes to vendor names and sorts a scanned host into a device type. Rules are checked
 * in a fixed order: printer, IoT, network device, server, workstation, then "Unknown". The first
 * matching rule wins. For example, a host whose vendor text contains "hp" and that also has port
 * 554 open is reported as "Printer", not "IoT".
 */
using System;
using System.Collections.Generic;

namespace Intune.Shared
{
    public static class RangerClassifier
    {
        /// <summary>
        /// Keys are the first three MAC octets in hex, joined by hyphens. Lookup ignores case but
        /// not the separator, so a colon-separated prefix finds nothing.
        /// </summary>
        public static readonly Dictionary<string, string> KnownOuis = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "00-50-56", "VMware" }, { "00-0C-29", "VMware" }, { "00-05-69", "VMware" }, { "00-15-5D", "Microsoft Hyper-V" },
            { "B8-27-EB", "Raspberry Pi" }, { "DC-A6-32", "Raspberry Pi" }, { "E4-5F-01", "Raspberry Pi" },
            { "24-0A-C4", "Espressif IoT (ESP32)" }, { "30-AE-A4", "Espressif IoT (ESP32)" }, { "84-0D-8E", "Espressif IoT (ESP8266)" },
            { "00-11-32", "Synology NAS" }, { "00-08-9B", "QNAP NAS" },
            { "3C-D9-2B", "HP Inc." }, { "00-1E-0B", "HP Inc. (LaserJet)" },
            { "00-80-77", "Brother Printer" }, { "00-00-85", "Canon Printer" }, { "00-00-AA", "Xerox Corporation" },
            { "00-1A-A0", "Dell Inc." }, { "18-66-DA", "Dell Inc." },
            { "54-EE-75", "Apple" }, { "F0-18-98", "Apple" }, { "AC-DE-48", "Apple" },
            { "00-1A-2B", "Cisco Systems" }, { "00-24-14", "Cisco Systems" },
            { "E4-8D-8C", "MikroTik" },
            { "68-D7-9A", "Ubiquiti Networks" }, { "B4-FB-E4", "Ubiquiti Networks" },
            { "50-C7-BF", "TP-Link" }, { "98-DA-C4", "TP-Link" },
            { "00-1F-CE", "Hikvision CCTV" }, { "44-19-B6", "Hikvision CCTV" }, { "E0-50-8B", "Dahua Technology" }
        };

        /// <summary>
        /// Vendor and hostname are lower-cased and tested by substring, so short tokens match
        /// broadly: "hp" in any vendor text, "nas" or "prn" anywhere in a hostname. A null vendor
        /// or hostname counts as empty. openPorts must not be null.
        /// </summary>
        public static string ClassifyDevice(List<int> openPorts, string? vendor, string? hostname)
        {
            string hName = (hostname ?? "").ToLowerInvariant();
            string vnd = (vendor ?? "").ToLowerInvariant();

            if (openPorts.Contains(9100) || vnd.Contains("printer") || vnd.Contains("hp") || vnd.Contains("brother") || vnd.Contains("canon") || vnd.Contains("xerox") || hName.Contains("prn") || hName.Contains("print")) return "Printer";
            if (openPorts.Contains(554) || vnd.Contains("cctv") || vnd.Contains("hikvision") || vnd.Contains("dahua") || vnd.Contains("espressif") || vnd.Contains("raspberry")) return "IoT";
            if (vnd.Contains("cisco") || vnd.Contains("mikrotik") || vnd.Contains("ubiquiti") || vnd.Contains("synology") || vnd.Contains("qnap") || hName.Contains("switch") || hName.Contains("router") || hName.Contains("gateway") || hName.Contains("nas")) return "NetworkDevice";
            // Example: ports 22 and 443 open gives "Server". Ports 445 and 88 also give "Server".
            // Port 445 alone fails this rule and becomes "Workstation".
            if ((openPorts.Contains(445) && (openPorts.Contains(3389) || openPorts.Contains(88))) || (openPorts.Contains(22) && (openPorts.Contains(80) || openPorts.Contains(443) || openPorts.Contains(3306) || openPorts.Contains(5432))) || hName.Contains("srv") || hName.Contains("server") || hName.Contains("dc-") || hName.Contains("db-")) return "Server";
            if (openPorts.Contains(445) || openPorts.Contains(135) || openPorts.Contains(139) || openPorts.Contains(3389)) return "Workstation";
            return "Unknown";
        }
    }
}
