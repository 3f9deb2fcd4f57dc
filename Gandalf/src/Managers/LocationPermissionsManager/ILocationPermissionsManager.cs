/*
 * Declares whether location permission is granted and whether its badge is ignored.
 */
namespace Gandalf.Managers.LocationPermissionsManager
{
	public interface ILocationPermissionsManager
	{
		bool IsGranted {get;}
        bool IgnoreBadge { get; set;}
	}
}
