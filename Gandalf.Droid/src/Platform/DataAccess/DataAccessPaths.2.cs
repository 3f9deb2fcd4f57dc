/*
 * Supplies the path of the SQLite favorites database: CommonConfig.FavoriteDbName under the
 * Personal folder, the same folder the cloud file adapter uses. The manager lifecycle hooks do
 * nothing.
 */
using System;
using System.IO;
using Common;
using Persistence;
using Resources;

namespace Gandalf.Droid.PLatform.DataAccess
{
    public class DataAccessPaths : ISqlitePath, IManager
    {
        public string PathToFavoritesDb()
        {
            string filename = CommonConfig.FavoriteDbName;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(path, filename);
        }

        public void OnManagerSystemShutdown()
        {
        }

        public void OnManagerSystemReady()
        {
        }
    }
}
