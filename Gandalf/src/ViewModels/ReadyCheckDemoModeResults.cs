/*
 * Holds three readiness flags for demo mode, each starting as true.
 */
namespace Gandalf.ViewModels
{
    public class ReadyCheckDemoModeResults
    {
        public bool IsBluetoothOK { get; set; } = true;
        public bool IsHIBatteryOK { get; set; } = true;
        public bool IsMobileBatteryOK { get; set; } = true;
    }
}
