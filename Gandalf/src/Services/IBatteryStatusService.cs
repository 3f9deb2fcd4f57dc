using System;
using Plugin.Battery.Abstractions;

namespace Gandalf.Services
{
    /// <summary>
    /// The phone's own battery: its charging status and remaining charge, and an event when either
    /// changes (the event carries no data; read the properties).
    /// </summary>
    public interface IBatteryStatusService
    {
        event EventHandler BatteryChanged;

        BatteryStatus Status { get; }

        int RemainingChargePercent { get; }
    }
}
