using Newtonsoft.Json;

namespace Model.Configuration
{
    /// <summary>
    /// Generic Configuration data.
    /// </summary>
    public struct ConfigurationData
    {
        public string ExternAppUrl;
        public string CloudUrl;
        public string SubscriptionKey;
        public long AdlSendInterval;
        public bool? IsTestViewEnabled;
        public bool PersistentConfiguration;
        public bool? LogToConsole;
        public bool? LogToFile;
        public string LogLevel;
        public string CloudEnvironment;
        public bool? DebugMode;


        /// <summary>
        /// Gets and sets a value indicating how fast the nudging wheel moves when used with a mouse.
        /// </summary>
        public double? NudgingSpeedFactor { get; set; }
   
        /// <summary>
        /// The returned text includes every public field and NudgingSpeedFactor, since Json.NET
        /// serializes public properties as well as fields.
        /// </summary>
        public override string ToString()
        {
            return $"[ConfigurationData: {JsonConvert.SerializeObject(this)}]";
        }
    }
}
