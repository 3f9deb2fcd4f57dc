namespace Gandalf.Classes
{
	/// <summary>
	/// Base interface for IOS and Android Permission Manager
	/// </summary>
	public interface IPermissionManager
	{
		/// <summary>
		/// Used to create a bluetooth discoverable permission in ios
		/// </summary>
		bool LocationPermissionIsGranted { get; }

		/// <summary>
		/// Used to check if location permission is blocked by the settings
		/// </summary>
		bool LocationPermissionRequestIsDisabled { get; }

		/// <summary>
		/// Requests the user for permission to pair with new devices.
		/// </summary>
		/// <param name="activity">The activity from which the request is made on Android, have not implemented this on iOS</param>
		void RequestLocationPermissions(object activity); 

		/// <summary>
        /// Updates the permission manager parameters, at the moment it is used on Android to store the current Activity.
		/// </summary>
		/// <param name="activity">The activity from which the update is made</param>
		void UpdatePermissionParameters(object activity); 

		/// <summary>
		/// This function will try to turn location on, if it is off.
		/// </summary>
		void RequestLocationTurnOn();
	}
}
