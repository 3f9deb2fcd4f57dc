/*
 * Migration receives a callback that decides, for each filename, whether that file is owned.
 */
namespace Persistence.Migration
{
    public delegate bool IsOwnedMyPersistences(string filename);

    public interface IPersistenceMigration
    {
        void MigratePersistenceManager(IsOwnedMyPersistences owner);
    }
}
