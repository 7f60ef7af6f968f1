/*
 * Uses each job of the library once on the folder given as the first argument: plants the canary
 * decoys there, logs two events to a file there and reads them back, signs and verifies a request
 * body, and classifies a few scanned hosts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intune.Shared;

if (args.Length < 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <folder>");
    return 1;
}
string folder = Path.GetFullPath(args[0]);

CanaryDefinitions.DeployCanariesToFolder(folder);
foreach (string name in CanaryDefinitions.CanaryFileNames)
    Console.WriteLine($"decoy: {Path.Combine(folder, name)} ({File.Exists(Path.Combine(folder, name))})");

DiagnosticLogger.LogFilePath = Path.Combine(folder, "diagnostics.jsonl");
DiagnosticLogger.Log("Example", DiagnosticLevel.Info, "Started", "example run started");
DiagnosticLogger.Log("Example", DiagnosticLevel.TamperAlert, "CanaryTouched", "a decoy was opened",
    new Dictionary<string, object> { ["file"] = CanaryDefinitions.CanaryFileNames[0], ["pid"] = 1234 });
foreach (DiagnosticEntry entry in DiagnosticLogger.GetRecentEntries(10))
    Console.WriteLine($"read back: {entry.TimestampUtc} {entry.Level} {entry.Source}::{entry.Event} {entry.Message} {string.Join(", ", entry.Details ?? new())}");

string secret = SecuritySigner.GenerateDeviceSecret();
long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
string nonce = Guid.NewGuid().ToString("N");
string body = "{\"action\":\"heartbeat\"}";
string signature = SecuritySigner.ComputeSignature("device-1", timestamp, nonce, body, secret);
Console.WriteLine($"signature: {signature}");
Console.WriteLine($"verify original body: {SecuritySigner.VerifySignature("device-1", timestamp, nonce, body, secret, signature)}");
Console.WriteLine($"verify changed body:  {SecuritySigner.VerifySignature("device-1", timestamp, nonce, body + " ", secret, signature)}");

Console.WriteLine($"vendor of B8-27-EB: {RangerClassifier.KnownOuis["b8-27-eb"]}");
Console.WriteLine($"office-prn01, port 9100: {RangerClassifier.ClassifyDevice(new List<int> { 9100 }, null, "office-prn01")}");
Console.WriteLine($"db-01, ports 22 and 5432: {RangerClassifier.ClassifyDevice(new List<int> { 22, 5432 }, "Dell Inc.", "db-01")}");
return 0;
