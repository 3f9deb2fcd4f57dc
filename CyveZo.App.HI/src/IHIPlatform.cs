using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Common.DataStructures;
using CyveZo.App.BLE;
using CyveZo.App.HI.Debug;
using CyveZo.App.HI.GATT;

namespace CyveZo.App.HI
{
	/// <summary>
	/// Method used for establishing or renewing a trusted bond
	/// </summary>
	public enum HIPlatformTrustedBondMethod
	{
		/// <summary>
		/// Zero marks that no bond method applies, so code that switches on this value must treat
		/// None as "no bond" rather than as a fourth way of bonding.
		/// </summary>
		None = 0,
		Boot = 1,
		Passcode = 2,
		/// <summary>
		/// DFU is a separate bond method from Boot and Passcode because CreateTrustedBondForDFU
		/// returns no TrustedBondInformation, so there is nothing to hand to EstablishTrustedBond
		/// afterwards.
		/// </summary>
		DFU = 3
	}

	/// <summary>
	/// Notifies HIPlatform lost trusted connection
	/// </summary>
	/// <param name="platform">The platform that lost its connection</param>
	public delegate void TrustedConnectionLost( IHIPlatform platform );

	/// <summary>
	/// Notifies change in trusted bond state 
	/// </summary>
	/// <param name="platform">The connected platform</param>
	public delegate void TrustedBondStateChanged( IHIPlatform platform );

	/// <summary>
	/// Signature for progress reporting
	/// </summary>
	/// <param name="platform">The platform object that is reporting the progress</param>
	/// <param name="completed">Number of completed operations</param>
	/// <param name="total">Total number of operations to complete</param>
	public delegate void HIProgressReading( IHIPlatform platform, int completed, int total );

	/// <summary>
	/// Defines the interface for a platform to be accessible by the pan-platform HIPlatformManager object
	/// </summary>
	public interface IHIPlatform
	{
		/// <summary>
		/// Gets the interface type.
		/// </summary>
		/// <value>The interface type.</value>
		HIInterfaceType InterfaceType
		{
			// Read-only; the interface type is fixed for the life of the platform object and
			// callers cannot switch it.
			get;
		}

		/// <summary>
		/// Gets the state.
		/// </summary>
		/// <value>The state.</value>
		HIPlatformConnectionState State
		{
			// Read-only; changes are reported through OnConnectionStateChanged, so listeners
			// should use that event instead of polling this value.
			get;
		}

		/// <summary>
		/// Gets the current trusted connection information.
		/// </summary>
		/// <value>The current trusted connection information.</value>
		TrustedBondInformation? CurrentTrustedBondInformation
		{
			// Nullable: it stays null until a bond has been created or established, so callers
			// must check HasValue before using it.
			get;
		}

		/// <summary>
		/// Gets or sets the debug hook.
		/// </summary>
		/// <value>The debug hook.</value>
		IHIPlatformDebugHook DebugHook
		{
			// The same hook type is also set on IDeEncoder, so a hook set here can sit between the
			// platform and its encryption, its key lookup and its HIID handling.
			get;
			set;
		}

		/// <summary>
		/// Connection state changed delegate.
		/// </summary>
		event ConnectionStateChanged OnConnectionStateChanged;

		/// <summary>
		/// Lost connection in trusted bond delegate.
		/// </summary>
		event TrustedConnectionLost OnLostTrustedConnection;

		/// <summary>
		/// Gets the security buffer lock.
		/// </summary>
		/// <value>The security buffer lock.</value>
		AsyncLock SecurityBufferLock
		{
			// Exposed as an AsyncLock so callers can await it across asynchronous BLE calls; a
			// plain lock statement cannot be held across an await.
			get;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the platform is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		bool Enabled
		{
			// Settable, separate from DisablePlatform and ResumePlatform, which are asynchronous
			// and keep the connection and the trusted bond.
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether MIC is enabled.
		/// </summary>
		/// <value><c>true</c> if MIC enabled; otherwise, <c>false</c>.</value>
		bool MICEnabled
		{
			// Read-only; the interface offers no setter and no method that switches MIC on or off.
			get;
		}

		/// <summary>
		/// Disables the platform keeping connection and trusted bond.
		/// </summary>
		/// <returns>The platform.</returns>
		Task DisablePlatform();

		/// <summary>
		/// Resumes the platform previously suspended via <see cref="DisablePlatform"/>.
		/// </summary>
		/// <returns>The platform.</returns>
		Task ResumePlatform();

		/// <summary>
		/// Initialize the connection to the platform.
		/// </summary>
		/// <param name="device">IBLEDevice representing the hearing instrument.</param>
		/// <param name="serverDescription">The GATTServerDescription representing the required services and characteristics.</param>
		/// <remarks><paramref name="device"/> cannot be null, if it is an exception is thrown.</remarks>
		Task InitializePlatform( IBLEDevice device, GATTServerDescription serverDescription );

		/// <summary>
		/// Gets the server description.
		/// </summary>
		/// <value>The server description.</value>
		GATTServerDescription ServerDescription
		{
			// Passed in through InitializePlatform, so it is only meaningful after initialization.
			get;
		}

		/// <summary>
		/// Gets the device.
		/// </summary>
		/// <value>The device.</value>
		IBLEDevice Device
		{
			// InitializePlatform throws on a null device, so once IsInitialized is true this is
			// expected to be non-null.
			get;
		}

		/// <summary>
		/// Gets the data from the characteristic identified by the specified <paramref name="uuid">UUID</paramref>.
		/// </summary>
		/// <param name="uuid">The <see cref="Guid">Guid</see> identifying the characteristic.</param>
		/// <returns>The data.</returns>
		Task<byte[]> GetData( Guid uuid );

		/// <summary>
		/// Sets the data to the characteristic identified by the specified <paramref name="uuid">UUID</paramref>.
		/// </summary>
		/// <param name="uuid">The <see cref="Guid">Guid</see> identifying the characteristic.</param>
		/// <param name="data">The data to write.</param>
		Task SetData( Guid uuid, byte[] data );

		/// <summary>
		/// Read the specified properties updating HIProperty.
		/// </summary>
		/// <param name="properties">Set of IHI properties.</param>
		/// <param name="progress">Delegete progress reporting</param>
		/// <param name="cancellationToken">An optional cancellation token.</param>
		Task Read( IHIProperty[] properties, HIProgressReading progress = null, CancellationToken cancellationToken = default( CancellationToken ) );

		/// <summary>
		/// Adds change listeners to properties and automatically adding notification
		/// </summary>
		/// <returns>The change listeners.</returns>
		/// <param name="properties">Properties.</param>
		/// <param name="changeListeners">Change listeners.</param>
		Task AddChangeListeners( IHIProperty[] properties, PropertyChanged changeListeners );

		/// <summary>
		/// Checks if the platform supports a specific characteristic
		/// </summary>
		/// <param name="uuid">Uuid.</param>
		bool HasSupport( Guid uuid );

		/// <summary>
		/// Adds a listener for value changed notification from the characteristic identified by the specified <paramref name="uuid">UUID</paramref>.
		/// </summary>
		/// <param name="uuid">The <see cref="Guid">Guid</see> identifying the characteristic to add the listener to.</param>
		/// <param name="listener">The <see cref="DataChanged">DataChanged</see> listener to add.</param>
		void AddListener( Guid uuid, DataChanged listener );

		/// <summary>
		/// Removes a listener for value changed notification from the characteristic identified by the specified <paramref name="uuid">UUID</paramref>.
		/// </summary>
		/// <param name="uuid">The <see cref="Guid">Guid</see> identifying the characteristic to remove the listener from.</param>
		/// <param name="listener">The <see cref="DataChanged">DataChanged</see> listener to remove.</param>
		void RemoveListener( Guid uuid, DataChanged listener );

		/// <summary>
		/// Gets an IHIProperty instance.
		/// </summary>
		/// <typeparam name="T">The type of instance to get</typeparam>
		/// <returns>An instance of IHIProperty</returns>
		Task<T> Get<T>() where T : IHIProperty;

		/// <summary>
		/// Gets an IHIProperty instance.
		/// </summary>
		/// <param name="property">The type of instance to get</param>
		/// <returns>An instance of IHIProperty</returns>
		Task<IHIProperty> GetProperty( Type property );

		/// <summary>
		/// Gets a value indicating whether this instance is in trusted bond creation.
		/// </summary>
		/// <value><c>true</c> if this instance is in trusted bond creation; otherwise, <c>false</c>.</value>
		bool InTrustedBondCreation
		{
			// While this is true, a bond is still being created and CancelCreateTrustedBond can
			// still abort it.
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is initialized.
		/// </summary>
		/// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
		bool IsInitialized
		{
			// Calls that need Device or ServerDescription depend on InitializePlatform having
			// completed first.
			get;
		}

		/// <summary>
		/// Gets the method of establishing or renewing a trusted bond.
		/// </summary>
		/// <value>The trusted bond method.</value>
		HIPlatformTrustedBondMethod TrustedBondMethod
		{
			// Tells the caller which Create method to use for this device, or None when no bond
			// method applies.
			get;
		}

		/// <summary>
		/// Get the number of passcode attempts left.
		/// </summary>
		/// <returns>The passcode attempts left.</returns>
		Task<uint> GetPasscodeAttemptsLeft();

		/// <summary>
		/// Get the battery level.
		/// </summary>
		/// <returns>The battery level.</returns>
		Task<HIPlatformBatteryLevel> GetBatteryLevel();

		/// <summary>
		/// Create a trusted bond via "boot" method.
		/// </summary>
		/// <returns>The trusted bond using boot.</returns>
		/// <param name="cancellationToken">A cancellation token to make the operation cancellable.</param>
		Task<TrustedBondInformation> CreateTrustedBondUsingBoot( CancellationToken cancellationToken );

		/// <summary>
		/// Create a trusted bond via passcode.
		/// </summary>
		/// <returns>The trusted bond using passcode.</returns>
		/// <param name="passcode">Passcode.</param>
		Task<TrustedBondInformation> CreateTrustedBondUsingPasscode( string passcode );

		/// <summary>
		/// Create a trusted bond via DFU method.
		/// </summary>
		Task CreateTrustedBondForDFU();

		/// <summary>
		/// Cancel the creation of a new trusted connection (bond).
		/// </summary>
		/// <returns>The create trusted connection.</returns>
		Task CancelCreateTrustedBond();

		/// <summary>
		/// Establishes the trusted bond.
		/// </summary>
		/// <returns>Updated HIPlatform Instance</returns>
		/// <param name="information">Platform information.</param>
		Task EstablishTrustedBond( TrustedBondInformation information );

		/// <summary>
		/// Gets the timestamp for when the trusted bond was started
		/// </summary>
		/// <value>The trusted bond started.</value>
		DateTime TrustedBondStarted
		{
			// Plain DateTime with no time zone given, so comparing it with other timestamps relies
			// on the implementation using the same clock kind.
			get;
		}

		/// <summary>
		/// Readout all settings in a HIContent.
		/// </summary>
		/// <returns>Tha content</returns>
		Task<HIContent> ReadoutAllSettings();

		/// <summary>
		/// Gets the supported direct streaming platform OS.
		/// </summary>
		/// <returns>The supported direct streaming platform OS.</returns>
		Task<IEnumerable<PlatformOS>> GetSupportedDirectStreamingPlatformOS();

		/// <summary>
		/// Is the device supporting ASHA Audio Streaming.
		/// </summary>
		/// <returns>true, if supported, false otherwise</returns>
		Task<bool> IsAshaStreamingSupported();
	}
}
