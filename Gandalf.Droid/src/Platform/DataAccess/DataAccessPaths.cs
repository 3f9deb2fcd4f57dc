/*
 * Locates, checks and deletes the favorites SQLite database file in the app's personal folder.
 * Each method recomputes the path through PathToFavoritesDb, so all three use one location built
 * from the configured file name.
 */
using System.IO;
using Gandalf.Favorites;
using Environment = System.Environment;
using Resources;


namespace Gandalf.Droid.Platform.DataAccess
{
    public class DataAccessPaths : ISqlitePath
    {
        public bool ExistsFavoritesDb()
        {
            return File.Exists(PathToFavoritesDb());
        }


        public string PathToFavoritesDb()
        {
            string dbFileName = CommonConfig.FavoriteDbName;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), dbFileName);

            return path;
        }


        public void RemoveFavoritesDb()
        {
            // The existence check means a call with no database file present does nothing.
            if (this.ExistsFavoritesDb())
            {
                File.Delete(PathToFavoritesDb());
            }
        }
    }
}
