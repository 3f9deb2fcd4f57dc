namespace Gandalf.CloudEnvironment
{
    /// <summary>
    /// The cloud environment the app starts with, by its CloudEnvironments name in any case.
    /// CloudConstants turns it into the URL and key; an unset or unknown name gives the first
    /// environment, Production.
    /// </summary>
    public static class Settings
    {
        public static string Environment { get; set; }
    }
}
