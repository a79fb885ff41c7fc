/*
 * Compile-time version and build metadata constants, plus a list of version strings whose first
 * entry equals APP_VERSION, and a settable runtime version that starts with that same value.
 */
namespace SolriBex.Build
{
    public static class AppVersionConfig
    {
        public const string APP_VERSION = "2.0.9.8.Livestream";
        public const string BUILD_NUMBER = "0";
        public const string BUILD_BRANCH = "qa/qa-main-1";
        public const string BUILD_COMMIT = "0000000";
        public const string BUILD_AUTHOR = "SolriBex";
        public static string[] APP_VERSIONS = new string[]
        {
            "2.0.9.8.Livestream",
            "2.0.6",
            "2.0.5",
            "2.0.4"
        };
        public static string RuntimeAppVersion = "2.0.9.8.Livestream";
    }
}
