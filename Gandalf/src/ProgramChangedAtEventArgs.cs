namespace Gandalf
{
    /// <summary>
    /// Side of the hearing instruments a program applies to.
    /// </summary>
    public enum ProgramSide
    {
        Both,
        Left,
        Right
    }

    /// <summary>
    /// Whether a program change came from the user or from location; Unknown when neither is known.
    /// </summary>
    public enum ProgramTriggerSource
    {
        User,
        Location,
        Unknown,
        // A geofence is a location trigger.
        Geofence = Location
    }

}
