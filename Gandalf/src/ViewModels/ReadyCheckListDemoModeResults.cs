/*
 * Holds three demo-mode readiness flags, for Bluetooth, HI battery and mobile battery, each
 * defaulting to true.
 */
namespace Gandalf.ViewModels
{
    public class ReadyCheckListDemoModeResults
    {
        public ReadyCheckListDemoModeResults()
        {
        }

        public bool IsBluetoothOK { get; set; } = true;

        public bool IsHIBatteryOK { get; set; } = true;

        public bool IsMobileBatteryOK { get; set; } = true;


    }
}
