using System;
using System.Text.RegularExpressions;

namespace CyveZo.XPlatform.Transform.Parsers
{
    /// <summary>
    /// Reads a version out of a firmware string as devices report it, such as "1.2.3.4" or
    /// "FW 1.2.3.4 (rc)": the first run of two to four dot-separated numbers.
    /// </summary>
    public static class DeviceFirmwareVersionParser
    {
        private static readonly Regex VersionPattern = new Regex(@"\d+(\.\d+){1,3}");

        public static bool TryParseFirmwareVersionString(string firmwareVersion, out Version version)
        {
            version = null;
            if (string.IsNullOrWhiteSpace(firmwareVersion))
            {
                return false;
            }
            Match match = VersionPattern.Match(firmwareVersion);
            return match.Success && Version.TryParse(match.Value, out version);
        }
    }
}
