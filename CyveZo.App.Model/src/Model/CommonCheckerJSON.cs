namespace Model
{
    /// <summary>
    /// Shared holder for the brand settings, loaded once at start like HearingInstrumentCheckerJSON.
    /// </summary>
    public static class CommonCheckerJSON
    {
        public static CommonBrand CommonBrandData { get; set; }

        public static void LoadCommonCheckerJson(CommonBrand JSON)
        {
            CommonBrandData = JSON;
        }
    }
}
