/*
 * Maps an environment name to the cloud endpoint and subscription key the app should use.
 * GetCloudEnvironmentData parses the name case-insensitively into CloudEnvironments, then switches
 * on the parsed value. Each handled member gets a new ConfigurationData that pairs the matching
 * base URL constant with that environment's key. Any other value ends in NotSupportedException, so
 * callers get either a filled configuration or an exception, never null.
 */
using System;
using Cloud;
using Model.Configuration;

namespace Gandalf.CloudEnvironment
{
    public static class CloudConstants
    {
        /// <summary>
        /// One base endpoint per environment, each ending in a trailing slash;
        /// GetCloudEnvironmentData is what chooses among them.
        /// </summary>
        public const string Production_URL = "https://apis.cloudservice.example/";
        public const string Alpha_URL = "https://alpapis.cloudservice.example/";
        public const string Verification_URL = "https://verapis.cloudservice.example/";
        public const string Evaluation_URL = "https://evlapis.cloudservice.example/";
        public const string Integration_URL = "https://intapis.cloudservice.example/";
        public const string Stageing_URL = "https://stgapis.cloudservice.example/";
        public const string Test_URL = "https://tstapis.cloudservice.example/";
        public const string Education_URL = "https://eduservices.cloudservice.example/";
        public const string Development_URL = "https://devgateway.cloudservice.example/";

        /// <summary>
        /// Builds a fresh ConfigurationData on every call, so a caller changing the returned object
        /// does not affect later results.
        /// </summary>
        public static ConfigurationData GetCloudEnvironmentData(string enviornment)
        {
            CloudEnvironments parsedEnviornment;
            // On a failed parse the out value is the enum's zero value, so the outcome depends on
            // which member, if any, has value 0. A numeric string also parses: "99" yields 99,
            // which matches no case and reaches the default branch.
            Enum.TryParse(enviornment, true, out parsedEnviornment);
            switch(parsedEnviornment)
            {
                case CloudEnvironments.Production:
                    return new ConfigurationData
                    {
                        CloudUrl = Production_URL,
                        SubscriptionKey = "<PRODUCTION_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Alpha:
                    return new ConfigurationData
                    {
                        CloudUrl = Alpha_URL,
                        SubscriptionKey = "<ALPHA_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Verification:
                    return new ConfigurationData
                    {
                        CloudUrl = Verification_URL,
                        SubscriptionKey = "<VERIFICATION_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Evaluation:
                    return new ConfigurationData
                    {
                        CloudUrl = Evaluation_URL,
                        SubscriptionKey = "<EVALUATION_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Integration:
                    return new ConfigurationData
                    {
                        CloudUrl = Integration_URL,
                        SubscriptionKey = "<INTEGRATION_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Staging:
                    return new ConfigurationData
                    {
                        CloudUrl = Stageing_URL,
                        SubscriptionKey = "<STAGING_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Test:
                    return new ConfigurationData
                    {
                        CloudUrl = Test_URL,
                        SubscriptionKey = "<TEST_SUBSCRIPTION_KEY>"
                    };
                case CloudEnvironments.Education:
                    return new ConfigurationData
                    {
                        CloudUrl = Education_URL,
                        SubscriptionKey = Education_URL
                    };
                case CloudEnvironments.Development:
                    return new ConfigurationData
                    {
                        CloudUrl = Development_URL,
                        SubscriptionKey = "<DEVELOPMENT_SUBSCRIPTION_KEY>"
                    };
                default:
                    // The message uses the parsed value, so an undefined number shows as itself,
                    // e.g. "99 is not supported".
                    throw new NotSupportedException(parsedEnviornment + " is not supported");
            }
        }
    }
}
