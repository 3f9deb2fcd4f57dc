namespace Common.Statemachine.Runtime
{
    /// <summary>
    /// Where a firmware installation run stands, as reported to the cloud when it ends.
    /// </summary>
    public enum RfuInstallationStatus
    {
        NotStarted,
        InProgress,
        Failing,
        Succeeded,
        Recovered,
        Failed,
        FailedWithEscalation,
        Aborted,
    }
}
