namespace Gandalf.ViewModels
{
    /// <summary>
    /// Why the home screen is disabled, if it is; NotSet is the default.
    /// </summary>
    public enum HomeDisableStateEnum
    {
        NotSet,
        Enabled,
        Connecting,
        WaitForBoot,
        DisabledIssue,
        DisabledBatteriesCharging,
        DisabledBatteriesFull,
        // Instruments busy with an update.
        Installing,
        // The Android views' names for these (Idle: home usable, the overlay hidden).
        Idle = Enabled,
        Enable = Enabled
    }
}
