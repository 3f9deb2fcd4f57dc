/*
 * Stores favorite records in a SQLite table through the connection given to each instance. Every
 * call is guarded by a lock shared by all instances. The factory opens that connection on the
 * favorites database path obtained from ISqlitePath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Persistence;
using SQLite;
using System.Threading.Tasks;

namespace Gandalf.Favorites
{
    public class FavoritesDataAccess : IFavoritesDataAccess, IDisposable
    {
        /// <summary>
        /// Static, so every instance serializes on the same lock even when each has its own
        /// connection.
        /// </summary>
        private static readonly object _locker = new object();
        private readonly SQLiteConnection Database;
        public FavoritesDataAccess(SQLiteConnection connection)
        {
            Database = connection ?? throw new ArgumentNullException(nameof(connection));
            // Ensures the FavoriteDb table exists before any read or write.
            Database.CreateTable<FavoriteDb>();
        }

        public IEnumerable<FavoriteDb> GetFavorites()
        {
            lock(_locker)
                return Database.Table<FavoriteDb>().Select(i => i).ToList();
        }

        public FavoriteDb GetFavorite(int id)
        {
            lock(_locker)
                return Database.Table<FavoriteDb>().FirstOrDefault(x => x.Id == id);
        }

        public int SaveFavorite(FavoriteDb item)
        {
            lock(_locker)
            {
                // An Id of 0 marks a new record, which is inserted; any other Id updates the
                // existing row.
                if(item.Id != 0)
                {
                    Database.Update(item);
                    return item.Id;
                }
                else
                {
                    Database.Insert(item);
                    return item.Id;
                }
            }
        }

        public int DeleteFavorite(int id)
        {
            lock(_locker)
                return Database.Delete<FavoriteDb>(id);
        }

        public void DeleteAllFavorites()
        {
            lock(_locker)
                Database.DeleteAll<FavoriteDb>();
        }

        public void Dispose()
        {
            lock(_locker)
                Database.Dispose();
        }
    }

    public class FavoritesDataAccessFactory : IManagerFactory
    {
        public async Task<object> CreateInstance()
        {
            var sqlitePath = await Singleton.Get<ISqlitePath>();
            // The returned instance owns this connection and disposes it in Dispose.
            return new FavoritesDataAccess(new SQLiteConnection(sqlitePath.PathToFavoritesDb()));
        }

        public List<Type> Dependencies => new List<Type>{typeof(ISqlitePath)};
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Auto;
    }
}
