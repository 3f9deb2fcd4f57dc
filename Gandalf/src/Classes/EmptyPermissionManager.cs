/*
 * Permission manager that always reports location permission as granted and requests as enabled,
 * while each request method does nothing.
 */
namespace Gandalf.Classes
{
    public class EmptyPermissionManager : IPermissionManager
    {
        public bool LocationPermissionIsGranted => true;
        public bool LocationPermissionRequestIsDisabled => false;

        public void RequestLocationPermissions(object activity)
        {

        }

        public void UpdatePermissionParameters(object activity)
        {

        }

        public void RequestLocationTurnOn()
        {
            
        }
    }
}
