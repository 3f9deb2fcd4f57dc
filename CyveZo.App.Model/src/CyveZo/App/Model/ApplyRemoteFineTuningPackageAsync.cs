/*
 * Declares the delegate types the model layer uses for its events and for asynchronous calls into
 * a hearing device, such as challenge responses, gain data and remote fine tuning. Each is only a
 * signature, so the raising and handling code lives elsewhere.
 */
using CyveZo.App.HI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.BLE;

namespace CyveZo.App.Model
{
    public delegate void CurrentFeatureValuesChanged();
    public delegate void DefaultFeatureValuesChanged();
    public delegate void HearingSystemFittingChanged();
    /// <summary>
    /// Handlers receive the previous and the new hearing system in that order, so a handler can
    /// detach from the old one before using the new one.
    /// </summary>
    public delegate void CurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem);
    public delegate void HearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration);

    public delegate string DemoModeProgramNameTranslator(int unifiedEnvId, ProgramAccessoryType accessoryType);

    public delegate void ConnectionProgressChanged(IHearingInstrument instrument);
    public delegate void DiscoverStateChanged(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus);
    public delegate void DiscoverProgressChanged(double discoverProgress);
    public delegate void BatteryLowMelodyPlayed();

	public delegate Task<byte[]> GetChallengeResponseAsync(byte[] challenge);
    public delegate Task<byte[]> GetDeviceHistoryRecordAsync(byte[] challenge);
	public delegate Task<byte[]> GetAllGainDataArrayAsync();
	public delegate Task<ADLInfo> GetADLInfoAsync();
	public delegate void BLEDeviceError(BLEDeviceException bleDeviceException);

    /// <summary>
    /// The token is a nullable CancellationToken that defaults to null rather than
    /// CancellationToken.None, so implementations must handle the absent case themselves.
    /// </summary>
    public delegate Task ApplyRemoteFineTuningPackageAsync(
        byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, IProgress<double> progressObserver = null,
        CancellationToken? token = null);

    public delegate void AuthenticationError(AuthException authException);

}
