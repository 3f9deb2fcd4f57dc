namespace Model
{
    /// <summary>
    /// The demo mode setup read from the demo configuration JSON, with the program names the app
    /// gives the hearing model.
    /// </summary>
    internal class JsonDemoModeConfiguration : IDemoModeConfiguration
    {
        public JsonDemoModeConfiguration(string demoModeConfigurationJSON)
        {
            Configuration = DemoModeConfiguration.LoadDemoModeConfiguration(demoModeConfigurationJSON);
        }

        public DemoModeConfiguration Configuration { get; }

        public GetDemoModeProgramName Translator => HearingModel.GetDemoModeProgramNameDeleg();
    }
}
