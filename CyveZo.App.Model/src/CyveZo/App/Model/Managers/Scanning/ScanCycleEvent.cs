/*
 * Stages of one scan cycle, numbered from CycleStarted (0) to CycleCompleted (3).
 */
namespace Model.Managers.Scanning
{
    public enum ScanCycleEvent
    {
        CycleStarted = 0,
        MonitoringCompleted,
        ResolvedDevice,
        CycleCompleted
    }
}
