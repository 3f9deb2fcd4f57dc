namespace Model
{
    /// <summary>
    /// Values are explicit from 0 to 4. NoDevice is 0 and the default.
    /// </summary>
    public enum ProgramDeviceType
    {
        NoDevice = 0,
        Telecoil = 1,
        StreamerSAS = 2,
        StreamerSpouseMic = 3,

        //Prog is coupled with Digital Audio Input
        DAI = 4,
    }
}
