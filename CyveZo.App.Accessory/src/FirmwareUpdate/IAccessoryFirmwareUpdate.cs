/*
 * Contract for updating accessory firmware. Start runs asynchronously over the chosen transport,
 * Stop ends it, and events report progress and a completion flag.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.Accessory.Enums;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.App.Accessory.FirmwareUpdate
{
    public interface IAccessoryFirmwareUpdate
    {
        Task Start(BleProtocol bleProtocol, FirmwareUpdatePackageData firmwarePackage);
        void Stop();
        
        event EventHandler<bool> Completed;
        event EventHandler<float> Progress;
    }
}
