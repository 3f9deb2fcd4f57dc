/*
 * Declares a migration step with an applicability test and its execution.
 */
namespace Gandalf.Migration
{
    public interface IMigrationTask
    {
        bool IsApplicable();
        void Execute();
    }
}
