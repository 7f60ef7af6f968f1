/*
 * Plants decoy files in a folder, creating the folder if needed. Each listed name is written with
 * the fixed header text. Existing files with those names are left as they are, so repeated calls
 * add nothing new. Any error ends the loop silently, possibly after only some decoys were written.
 */
using System.IO;

namespace Intune.Shared
{
    public static class CanaryDefinitions
    {
        public const string CanaryTokenHeader = "SENTINELONE_CANARY_INTEGRITY_TOKEN_v2026_DO_NOT_MODIFY";

        public static readonly string[] CanaryFileNames = {
            "!000_finans_bilanco_2026.xlsx",
            "aaa_kurumsal_sifreler.docx",
            "!000_sirket_yedekleri.xlsx",
            "_canary_token_vault.pdf"
        };

        public static void DeployCanariesToFolder(string folder)
        {
            try
            {
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                foreach (string name in CanaryFileNames)
                {
                    string target = Path.Combine(folder, name);
                    // An existing file is never overwritten, even if its content no longer matches
                    // the header.
                    if (!File.Exists(target))
                    {
                        File.WriteAllText(target, CanaryTokenHeader);
                    }
                }
            }
            catch { }
        }
    }
}
