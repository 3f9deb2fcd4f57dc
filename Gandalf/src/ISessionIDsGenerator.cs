/*
 * Produces a SessionIDs value through one parameterless GenerateIDs call.
 */
namespace Gandalf
{
    public interface ISessionIDsGenerator
    {
        SessionIDs GenerateIDs();
    }
}
