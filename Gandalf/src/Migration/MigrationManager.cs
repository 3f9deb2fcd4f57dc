/*
 * Collects migration tasks and, on Execute, runs those whose IsApplicable returns true, in the
 * order they were added, then empties the list so each registration runs at most once.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.Migration
{
    public class MigrationManager : IMigrationManager
    {
        private readonly List<IMigrationTask> Tasks = new List<IMigrationTask>();

        public void AddTask(IMigrationTask task)
        {
            Tasks.Add(task);
        }

        public void Execute()
        {
            foreach (var task in Tasks.Where(t => t.IsApplicable()))
            {
                task.Execute();
            }

            Tasks.Clear();
        }
    }
}
