/*
 * The registration area, with property-change notification. It exposes the device id and nullable
 * feature flags, which can hold a third state besides true and false. It also raises events for
 * registration and for tele-audiology status changes. LiveAssistCallReceived is synchronous.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Cloud
{
    public interface ICloudRegister: INotifyPropertyChanged
    {
        event EventHandler AppRegisteredInCloud;
        event EventHandler TeleAudiologyStatusChanged;

        string MobileDeviceId { get; }

        bool? IsRosEnabled { get; }

        bool? IsRosEnabledForInstrument { get; }

        bool? IsRfuEnabledGlobally { get; }

        bool? IsRfuEnabledForInstruments { get; }

        bool IsTeleAudiologyEnabled { get; }

        Task<bool> IsRemoteOptimizationServiceAvailableAsync();

        void LiveAssistCallReceived();
    }
}
