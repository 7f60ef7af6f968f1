/*
 * Each entry is lower case with a leading dot. An ordinal Contains check only matches extensions
 * normalized the same way.
 */
namespace Intune.Shared
{
    public static class VssDefinitions
    {
        public static readonly string[] RansomwareExtensions = { ".locked", ".crypto", ".crypt", ".crypted", ".wnry", ".wcry", ".lockbit", ".blackcat", ".stop", ".djvu", ".enc", ".encrypted", ".mallox", ".phobos", ".makop", ".cuba", ".medusa" };
    }
}
