namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// A program of a hearing instrument: its index and environment.
    /// </summary>
    public class AppProgramDataModel
    {
        public uint ProgramEnvironmentId { get; set; }

        public short ProgramIndex { get; set; }
    }
}
