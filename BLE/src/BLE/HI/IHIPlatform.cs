/*
 * Contract for a device platform: InitializePlatform binds it to a BLE device and a GATT server
 * description, and IsInitialized reports whether that happened. Data is read and written by UUID
 * or through typed IHIProperty objects. A trusted bond is created by boot, passcode or DFU,
 * EstablishTrustedBond takes TrustedBondInformation, and state changes arrive through events. A
 * crypto interface and a debug hook with input and output buffers are declared here too.
 */
using System;
using System.Threading.Tasks;
using BLE.HI;
using Common;
using BLE.GATT;
using System.Threading;
using BLE.Content;
using System.Collections.Generic;

namespace BLE.HI
{
	public interface IHIPlatform
	{
		HIInterfaceType InterfaceType { get; }

		event ConnectionStateChanged OnConnectionStateChanged;
		event TrustedConnectionLost OnLostTrustedConnection;
		AsyncLock SecurityBufferLock { get; }

		bool Enabled { get; set; }

		bool MICEnabled { get; }

		bool UseMICIfPossible { get; set; }

		HIPlatformConnectionState State { get; }
		/// <summary>
		/// Nullable, so callers must check for a value before using it.
		/// </summary>
		TrustedBondInformation? CurrentTrustedBondInformation { get; }
		IHIPlatformDebugHook DebugHook { get; set; }

		Task DisablePlatform();

		Task ResumePlatform();

		Task InitializePlatform(IBLEDevice device, GATTServerDescription serverDescription);

		GATTServerDescription ServerDescription { get; }
		IBLEDevice Device { get; }

		Task<byte[]> GetData(Guid uuid);

		Task SetData(Guid uuid, byte[] data);

		/// <summary>
		/// The progress callback defaults to null, so implementations must allow it to be absent.
		/// </summary>
		Task Read(IHIProperty[] properties, HIProgressReading progress = default(HIProgressReading));

		Task AddChangeListeners(IHIProperty[] properties, PropertyChanged changeListeners);

		bool HasSupport(Guid uuid);

		void AddListener(Guid uuid, DataChanged listener);
		void RemoveListener(Guid uuid, DataChanged listener);

		/// <summary>
		/// Generic lookup constrained to IHIProperty; GetProperty below does the same by runtime
		/// Type.
		/// </summary>
		Task<T> Get<T>() where T : IHIProperty;

		Task<IHIProperty> GetProperty(Type property);

		bool InTrustedBondCreation { get; }

		bool IsInitialized { get; }

		HIPlatformTrustedBondMethod TrustedBondMethod { get; }

		Task<uint> GetPasscodeAttemptsLeft();

		Task<HIPlatformBatteryLevel> GetBatteryLevel();

		/// <summary>
		/// Only the boot variant takes a cancellation token; passcode and DFU creation do not.
		/// </summary>
		Task<TrustedBondInformation> CreateTrustedBondUsingBoot(CancellationToken cancellationToken);

		Task<TrustedBondInformation> CreateTrustedBondUsingPasscode(string passcode);

		Task CreateTrustedBondForDFU();

		Task CancelCreateTrustedBond();

		Task EstablishTrustedBond(TrustedBondInformation information);

		DateTime TrustedBondStarted { get; }

		Task<HIContent> ReadoutAllSettings ();

		Task<IEnumerable<PlatformOS>> GetSupportedDirectStreamingPlatformOS ();
		Task<bool> IsAshaStreamingSupported ();
	}

	public delegate void MessageIntegrityCheckError (IHIPlatform platform);

	public interface IHIPlatformCrypto
	{
		byte[] Encrypt (byte[] data);
		byte[] Decrypt (byte[] data);
	}

	public interface IHIPlatformDebugHook
	{
		void Encrypt (byte[] inArray, byte[] outArray);
		void Decrypt (byte[] inArray, byte[] outArray);

		/// <summary>
		/// Takes the same version and index as IDeEncoder.GetAppBaseKey, plus a suggested key.
		/// </summary>
		byte[] AppKey (int version, int appIndex, byte[] suggestedKey);

		byte[] HIIDTransform (byte[] hiid);
	}
}
