/*
 * Exposes registration state and feature flags, and raises events when registration or
 * tele-audiology status changes. It extends INotifyPropertyChanged, so UI code can bind to its
 * properties.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudRegister : INotifyPropertyChanged
    {
        event EventHandler AppRegisteredInCloud;

        event EventHandler TeleAudiologyStatusChanged;

        event EventHandler<CloudRegistrationChangedEventArgs> CloudRegistrationChanged;

        string MobileDeviceId { get; }

        /// <summary>
        /// These three flags are nullable, so callers must handle null separately from false.
        /// </summary>
        bool? IsRosEnabledGlobally { get; }

        bool? IsRfuEnabledGlobally { get; }

        bool? IsRfuEnabledForInstruments { get; }

        bool IsTeleAudiologyEnabled { get; }

        Task<bool> IsRemoteOptimizationServiceAvailableAsync();

        /// <summary>
        /// Synchronous and returns nothing; callers get no result from it.
        /// </summary>
        void LiveAssistCallReceived();
    }
}
