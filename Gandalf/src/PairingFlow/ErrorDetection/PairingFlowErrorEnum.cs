using System;
namespace Gandalf.PairingFlow.ErrorDetection
{
    /// <summary>
    /// IMPORTANT !!! - THE ITEMS MUST ADHERE TO THE FOLLOWING RULES:
    /// 1. ONLY ADD NEW ENUM VALUES AT THE END OF THE ENUM!!!
    /// 2. ONLY APPEND NEW ENUM VALUES TO THE END OF THE LIST!!!
    /// 3. DO **NOT** CHANGE THE VALUE OF PREVIOUSLY DEFINED ENUMS BY RE-ORGANIZED THE ITEMS!!!
    /// 4. WHEN THE VALUE OF AN ENUM **CHANGE** IT MAKES IT **NOT BACKWARDS COMPATIBLE**!!!
    /// Why are the above rules so important? 
    /// If the value of an ENUM changes the logic will no longer work as expected because the ENUM will be off - it becomes "broken" - it produces static we want to avoid!
    /// As an example: for the original installation FailedNoPairedHIs would be "11" this test could be "if (MyEnum == GNErrorEnum.FailedNoPairedHIs)"   
    /// If we were to add a new enum value AFTER "FailedNoPairedHIs = 11," the numbers would shift and FailedNoPairedHIs could now become "12"!!!
    /// Similarly if we were rearranged (changed the order) of the items in the list it would also produce static!
    /// BE VERY CAREFUL WITH CHANGING THE ENUM!!! ---> CHECK WITH YOUR TECH LEAD IF YOU ARE IN DOUBT!!!
    /// </summary>
    public enum PairingFlowErrorEnum
    {
        /// <summary>
        /// Check passed and no errors found.
        /// </summary>
        OK = 0,

        /// <summary>
        /// The flow must be restarted. Stop whatever you are doing and navigate to the first step.
        /// Display error dialog with 2 buttons:
        /// 1. Retry
        /// 2. Close 
        /// </summary>
        RestartEntryFlowDontShowError = 1,

        /// <summary>
        /// Bluetooth is off.
        /// Display error dialog with 2 buttons:
        /// 1. Give Access
        /// 2. Close 
        /// </summary>
        BluetoothIsOff = 2,

        /// <summary>
        /// Bluetooth is unauthorized. Access was denied.
        /// Display error dialog with 3 buttons:
        /// 1. Close
        /// 2. Open Settings
        /// 3. Try again
        /// </summary>
        BluetoothIsUnauthorized = 3,

        /// <summary>
        /// The application does not have the proper location permission.
        /// Display error dialog with 2 buttons:
        /// 1. Give Access
        /// 2. Close
        /// </summary>
        LocationPermissionIsMissing = 4,

        /// <summary>
        /// Location services are disabled on the device.
        /// Display error dialog with 2 buttons:
        /// 1. Open Settings (even if the Reason is IOs14LocationAccuracyIsReduced!)
        /// 2. Close
        /// </summary>
        GeolocationIsDisabled = 5,

        /// <summary>
        /// No hearing aids were found during scanning. Cannot proceed. Display error and exit scanning.
        /// Error dialog: "Sorry, we couldn't find any hearing devices. Make sure your hearing devices are on and ready to pair, then try again."
        /// 1. Retry
        /// 2. Cancel
        /// </summary>
        HearingAidsNotFoundDuringScanning = 6,

        /// <summary>
        /// The HIs only support another app (Omnibud or SpeechOne in Europe) that is not installed on this device.
        /// Display error dialog with 2 buttons:
        /// 1. Close
        /// 2. Alternate app that should be used on this device. Either:
        ///    a. OmniBud
        ///    b. SpeechOne 
        /// </summary>
        FailedOnlySupportedByOtherApp = 7,

        /// <summary>
        /// If bonding failed left but succeeded right (or vise versa) or if bonding timed out!
        /// Note: If this error is enabled the Reason String have details - especially needed on iOS.
        /// Display error dialog with 2 buttons:
        /// 1. Close
        /// 2. Retry
        /// </summary>
        BondingFailed = 8,
        
        /// <summary>
        /// An error occurred while scanning for hearing instruments.
        /// Display error and exit scanning with a Cancel button. The reason-code is provided in some cases.
        /// Typically the fix is simply to go to the BLE-state-machine and call abort()
        /// 1. Retry
        /// 2. Cancel
        /// </summary>
        ScanningException = 9,

        /// <summary>
        /// HIs might be CyveZo, but they are too old to work with the app.
        /// Display error dialog with 3 buttons:
        /// 1. Close
        /// 2. Security. Button that takes you so you can see the fine print. 
        /// 3. Try with other HI. This takes you back to FTU scanning screen.
        /// </summary>
        FailedUnsupportedHIs = 10,

        /// <summary>
        /// At least one of the HIs are not paired at the OS level.
        /// Display dialog when should pair.
        /// </summary>
        FailedNoPairedHIs = 11,

        /// <summary>
        /// During SetTrustedDevice HIs reported Trusted Bond Authentication not Accepted.
        /// Display dialog when should pair.
        /// 1. Open settings button that bring the user to settings so can delete.
        /// 2. Start pairing process.
        /// </summary>
        FailedTrustedBondAuthNotAccepted = 12,

        /// <summary>
        /// The SetTrustedDevice state-machine that displayed TrustedBond has been blocked at the IOs level.
        /// Display dialog with button takes to settings for removal of the blocked HI.
        /// </summary>
        FailedTrustedBondAuthBlocked = 13,

        /// <summary>
        /// HIs are disconnected.
        /// Display error dialog with 2 buttons:
        /// 1. Retry
        /// 2. Close
        /// </summary>
        FailedHIsDisconnected = 14,

        /// <summary>
        /// The HIs reported a Trusted Bond when it was not possible to create one or the TB that existed failed.
        /// Display error dialog with 2 buttons:
        /// 1. Retry
        /// 2. Close
        /// </summary>
        FailedUnexpectedError = 15,

        /// <summary>
        /// It was not possible to create a TrustedBond because it timed out.
        /// Display error dialog with 2 buttons:
        /// 1. Retry
        /// 2. Close
        /// </summary>
        FailedTimeout = 16,

        /// <summary>
        /// This Pairing Flow is only supported by another host app that is already installed.
        ///
        /// 1. Retry
        /// 2. Close
        /// </summary>
        SupportedBySuggestedApp = 17
    }
}
