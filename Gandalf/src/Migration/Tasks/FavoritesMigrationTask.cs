/*
 * Copies favorites out of a separate favorites database into the data access passed in, but only
 * while that database exists. The favorites database is then removed and the favorite manager
 * reloads, so it sees the copied entries.
 */
using System;
using Gandalf.Favorites;

namespace Gandalf.Migration.Tasks
{
    public class FavoritesMigrationTask : IMigrationTask
    {

        private readonly ISqlitePath _sqlitePath;
        private readonly IFavoritesDataAccess _favoritesDataAccess;
        private readonly FavoriteManager _favoriteManager;

        public FavoritesMigrationTask(ISqlitePath sqlitePath, IFavoritesDataAccess favoritesDataAccess, FavoriteManager favoriteManager)
        {
            _sqlitePath = sqlitePath ?? throw new ArgumentNullException(nameof(sqlitePath));
            _favoritesDataAccess = favoritesDataAccess ?? throw new ArgumentNullException(nameof(favoritesDataAccess));
            _favoriteManager = favoriteManager ?? throw new ArgumentNullException(nameof(favoriteManager));
        }

        public bool IsApplicable()
        {
            return _sqlitePath.ExistsFavoritesDb();
        }

        public void Execute()
        {
            // Result blocks until the async factory finishes. If the created instance isn't
            // IDisposable, the cast yields null, so nothing is disposed and no favorites are
            // copied.
            using (var instance = (new FavoritesDataAccessFactory()).CreateInstance().Result as IDisposable)
            {
                var factory = instance as IFavoritesDataAccess;
                if (factory != null)
                {
                    foreach (var favorit in factory.GetFavorites())
                    {
                        _favoritesDataAccess.SaveFavorite(favorit);
                    }
                }
            }

            // This runs after the using block, so the source instance is disposed before its
            // database is removed. It runs even when nothing was copied.
            _sqlitePath.RemoveFavoritesDb();
            _favoriteManager.LoadFavorites();
        }
    }
}
