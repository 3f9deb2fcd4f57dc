/*
 * Describes one hearing-aid program: its index, its native and unified environment ids, its input
 * mode, category, accessory type and device type, and flags for manual, auto-DAI manual,
 * streaming, auto, fitted and available. Name can be changed, while OriginalName is read-only. The
 * interface also extends INotifyPropertyChanged and IAdvancedFeatures.
 */
using System.ComponentModel;

namespace Model
{
    public interface IProgram : INotifyPropertyChanged, IAdvancedFeatures
    {
        ProgramIndex Index
        {
            get;
        }

        uint NativeEnvironmentId
        {
            get;
        }

        uint UnifiedEnvironmentId
        {
            get;
        }

        ProgramInputMode InputMode
        {
            get;
        }

        string Name
        {
            get;
            set;
        }

        string OriginalName
        {
            get;
        }

        ProgramCategory Category
        {
            get;
        }

        ProgramAccessoryType AccessoryType
        {
            get;
        }

        bool HasDevice
        {
            get;
        }

        ProgramDeviceType DeviceType
        {
            get;
        }

        bool IsManualProgram
        {
            get;
        }

        bool IsAutoDAIManualProgram
        {
            get;
        }

        bool IsStreamingProgram
        {
            get;
        }

        bool IsAutoProgram
        {
            get;
        }

        bool IsFitted
        {
            get;
        }

        bool IsAvailable
        {
            get;
        }

        /// <summary>
        /// Name and the three LastKnown values for microphone volume, device volume and gain info
        /// are the only members of this interface with setters.
        /// </summary>
        Volume LastKnownMicrophoneVolume
        {
            get;
            set;
        }

        Volume LastKnownDeviceVolume
        {
            get;
            set;
        }

        GainInfo LastKnownGainInfo
        {
            get;
            set;
        }
    }
}
