namespace Gandalf.UI
{
    /// <summary>
    /// The user's choice when the guiding tips are switched on again.
    /// </summary>
    public enum NudgingRestartChoice
    {
        ContinueFromWhereYouLeft,
        StartFromTheBeginning
    }
}
