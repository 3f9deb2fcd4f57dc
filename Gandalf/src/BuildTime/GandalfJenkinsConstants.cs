/*
 * Nine public string constants, one per short prefix. Const values are copied into referencing
 * assemblies at compile time, so those assemblies must be rebuilt after a value changes.
 */
namespace Gandalf.BuildTime
{
    public static class GandalfJenkinsConstants
    {
        public const string PRD_SK = "PRD_SECRET_KEY_PLACEHOLDER";
        public const string ALP_SK = "ALP_SECRET_KEY_PLACEHOLDER";
        public const string VER_SK = "VER_SECRET_KEY_PLACEHOLDER";
        public const string EVL_SK = "EVL_SECRET_KEY_PLACEHOLDER";
        public const string INT_SK = "INT_SECRET_KEY_PLACEHOLDER";
        public const string STG_SK = "STG_SECRET_KEY_PLACEHOLDER";
        public const string TST_SK = "TST_SECRET_KEY_PLACEHOLDER";
        public const string EDU_SK = "https://education.example/";
        public const string DEV_SK = "DEV_SECRET_KEY_PLACEHOLDER";
    }
}
