using System;
using System.Threading.Tasks;

namespace CyveZo.App.HI
{
	/// <summary>
	/// When an IHIProperty is changed, this delegate is triggered
	/// </summary>
	/// <param name="property">Property.</param>
	public delegate void PropertyChanged( IHIProperty property );

	/// <summary>
	/// Contract for an HI property, with a byte buffer containing the value of the property
	/// </summary>
	public interface IHIProperty
	{
		/// <summary>
		/// Fires when a property changes value
		/// </summary>
		event PropertyChanged OnPropertyChanged;

		/// <summary>
		/// Fires when a call to Write has finished
		/// </summary>
		event PropertyChanged OnPropertyWritten;

		/// <summary>
		/// HI Platform this property belongs to
		/// </summary>
		IHIPlatform Platform
		{
			// Back-reference set through Initialize; before that call a property has no platform
			// to read or write through.
			get;
		}

		/// <summary>
		/// Name of the property
		/// </summary>
		string Name
		{
			// Given by Initialize together with the UUID; the UUID, not the name, is what
			// identifies the property across platforms.
			get;
		}

		/// <summary>
		/// Holds the property value
		/// </summary>
		byte[] Data
		{
			// Holds the last value read, written or notified; Write updates it only when
			// notification has been set up.
			get;
		}

		/// <summary>
		/// Indicates to the platform managing function that the property should be read when doing a readout
		/// </summary>
		bool Readable
		{
			// Readable only decides whether the property takes part in a readout; it does not stop
			// a direct call to Read.
			get;
		}

		/// <summary>
		/// Enables/disables notifications for the property to catch updates while the property is being changed
		/// </summary>
		bool Notifying
		{
			// Read-only here; AddChangeListeners on the platform turns notifications on as it adds
			// listeners.
			get;
		}

		/// <summary>
		/// UUID which is an unique ID of the property, should be identical on all platforms and is used to identify supported properties on different platforms
		/// </summary>
		Guid UUID
		{
			// Should be the same on every platform, so HasSupport on a platform can be checked
			// with this UUID.
			get;
		}

		/// <summary>
		/// Used to prevent notifications from kicking in while in the middle of a change of the property
		/// </summary>
		bool PreventNotification
		{
			// While true, incoming notifications are held back so that a half-finished change does
			// not overwrite Data.
			get;
		}

		/// <summary>
		/// Read this hi property.
		/// </summary>
		Task<byte[]> Read();

		/// <summary>
		/// Indicates if this property can be written from the MMI
		/// </summary>
		bool Writable
		{
			// Writable only means the property can be written from the MMI; it says nothing about
			// the readout done through Readable.
			get;
		}

		/// <summary>
		/// Writes the temporary data to the property, if notify has been initialized calling write will update the property value and a change will be notified.
		/// </summary>
		/// <returns>Async wait.</returns>
		/// <param name="data">Data.</param>
		Task Write( byte[] data );

		/// <summary>
		/// Initialize this hi property for a specific platform.
		/// </summary>
		/// <returns>An awaitable task.</returns>
		/// <param name="platform">Platform.</param>
		/// <param name="name">Name.</param>
		/// <param name="uuid">Uuid.</param>
		Task Initialize( IHIPlatform platform, string name, Guid uuid );
	}
}
