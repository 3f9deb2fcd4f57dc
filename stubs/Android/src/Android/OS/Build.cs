// Stand-in for Mono.Android (not served): Android.OS.Build, what the host says of itself.
using System;

namespace Android.OS
{
    /// <summary>
    /// The host plays an Android 13 phone; it is the machine it runs on and has no radio.
    /// </summary>
    public static class Build
    {
        public static string Model => Environment.MachineName;

        public static string RadioVersion => null;

        public static string Hardware => Environment.OSVersion.Platform.ToString().ToLowerInvariant();

        public static string Id => Environment.OSVersion.Version.ToString();

        public static string Fingerprint => $"host/{Model}/{Id}:{VERSION.Release}/{Id}/{VERSION.Sdk}:user/release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Sdk => ((int)SdkInt).ToString();

            public static string Release => "13";

            public static string Codename => "REL";
        }
    }
}
