/*
 * Three-state enum, numbered 0 to 2, with NotRegistered as the default value.
 */
namespace Cloud
{
    public enum CloudManagerRegistrationState
    {
        NotRegistered,
        Registering,
        Registered
    }
}
