/*
 * Lists four configurations. Simulator is zero, so it is the default value.
 */
namespace Gandalf.Classes
{
    public enum AppConfiguration
    {
        Simulator,
        Test,
        Production,
        Debug
    }
}
