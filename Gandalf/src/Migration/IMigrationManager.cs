/*
 * Declares collecting migration tasks with AddTask, then running them with Execute.
 */
namespace Gandalf.Migration
{
    public interface IMigrationManager
    {
        void AddTask(IMigrationTask task);
        void Execute();
    }
}
