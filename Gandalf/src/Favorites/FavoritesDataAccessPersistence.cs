/*
 * Keeps favorites as JSON strings in user settings, one key per favorite of the form
 * gandalf.favorite.#.{id}, alongside a static set of known ids. OnManagerSystemReady rebuilds that
 * set from the stored keys and must run before GetFavorites or NextId can see any ids; shutdown
 * empties the set. Saves and deletes update the setting and the id set, then raise
 * FavoriteUpdated, all under one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Model;
using Persistence;
using Newtonsoft.Json;

namespace Gandalf.Favorites
{
    public class FavoriteUpdatedEventArgs : EventArgs
    {
        public readonly FavoriteDb Favorite;
        public readonly FavoriteUpdatedAction Action;

        public FavoriteUpdatedEventArgs(FavoriteDb favorite, FavoriteUpdatedAction action)
        {
            Favorite = favorite;
            Action = action;
        }
    }

    public class FavoritesDataAccessPersistence : IManager, IFavoritesDataAccess, IFavoritesDataAccessEvents
    {
        private readonly IPersistenceManager _persistenceManager;

        public FavoritesDataAccessPersistence(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public event EventHandler<FavoriteUpdatedEventArgs> FavoriteUpdated;

        /// <summary>
        /// Deletion events carry a record holding only the Id, because the stored data has already
        /// been removed.
        /// </summary>
        protected void OnFavoriteUpdated(int id, FavoriteUpdatedAction action)
        {
            OnFavoriteUpdated(new FavoriteDb {Id = id}, action);
        }

        protected void OnFavoriteUpdated(FavoriteDb favorite, FavoriteUpdatedAction action)
        {
            if (FavoriteUpdated != null)
            {
                var args = new FavoriteUpdatedEventArgs(favorite, action);
                // Handlers run while the caller still holds _locker; Monitor locks are reentrant,
                // so a handler that calls back into this store on the same thread does not block.
                FavoriteUpdated(this, args);
            }
        }

        public IEnumerable<FavoriteDb> GetFavorites()
        {
            lock(_locker)
            {
                // The sequence of loading favorites in _favoriteIds is non-deterministic and therefore sorting of
                // favorites in _favoriteIds is mandatory.
                return _favoriteIds.Select(fid => GetFavorite(fid)).Where(f => f != null).OrderBy(f => f.Id).ToList();
            }
        }

        /// <summary>
        /// Reads the setting on every call; a missing or empty value yields null, which
        /// GetFavorites drops.
        /// </summary>
        public FavoriteDb GetFavorite(int id)
        {
            lock(_locker)
                return FromJson(_persistenceManager.GetUserSettingAsString(GetKey(id)));
        }

        public int SaveFavorite(FavoriteDb favorite)
        {
            lock(_locker)
            {
                var action = FavoriteUpdatedAction.Updated;
                // Id 0 marks a new favorite, which receives the next id and is reported as
                // Inserted; any other Id overwrites its key and is reported as Updated.
                if(favorite.Id == 0)
                {
                    favorite.Id = NextId();
                    action = FavoriteUpdatedAction.Inserted;
                }

                _persistenceManager.SetUserSetting(GetKey(favorite.Id), ToJson(favorite));
                // Adding an id that is already tracked leaves the HashSet unchanged.
                _favoriteIds.Add(favorite.Id);

                OnFavoriteUpdated(favorite, action);

                return favorite.Id;
            }
        }

        public int DeleteFavorite(int id)
        {
            lock(_locker)
            {
                // Returns 1 only when the id was tracked; an unknown id touches no setting and
                // raises no event.
                if(_favoriteIds.Remove(id))
                {
                    _persistenceManager.DeleteUserSetting(GetKey(id));
                    OnFavoriteUpdated(id, FavoriteUpdatedAction.Deleted);
                    return 1;
                }

                return 0;
            }
        }

        public void DeleteAllFavorites()
        {
            lock(_locker)
            {
                // Iterates over a copy because DeleteFavorite removes ids from the set during the
                // loop.
                foreach (var favId in _favoriteIds.ToList())
                {
                    DeleteFavorite(favId);
                }
            }
        }

        public void OnManagerSystemReady()
        {
            lock(_locker)
            {
                // GetKey(0) gives gandalf.favorite.#.0, and removing "0" leaves the prefix
                // gandalf.favorite.#. that every favorite key shares.
                string key = GetKey(0).Replace("0", "");
                // Each matching key is stripped down to its id text, so gandalf.favorite.#.12
                // yields 12. Text that is not an integer becomes -1 and is dropped, along with 0
                // and negative ids.
                var actualIds = _persistenceManager.GetUserSettingsForStringWildCard(key)
                    .Select(kv => kv.Key.Replace(key, "")).
                    Select(k => int.TryParse(k, out var d) ? d : -1)
                    .Where(fid => fid > 0)
                    .ToList();

                _favoriteIds.Clear();
                actualIds.ForEach(fid => _favoriteIds.Add(fid));
            }
        }

        public void OnManagerSystemShutdown()
        {
            lock(_locker)
                _favoriteIds.Clear();
        }

        protected int NextId()
        {
            string key = Key + ".lastId";
            // Taking the larger of the tracked maximum and the stored last id prevents reuse of
            // deleted ids: with ids {3, 5} and lastId 7, the next id is 8, which is then stored as
            // lastId.
            var maxId = _favoriteIds.Any() ? _favoriteIds.Max() : 0;
            var lastId = _persistenceManager.GetUserSettingAsInt(key);
            var nextId = Math.Max(maxId, lastId) + 1;
            _persistenceManager.SetUserSetting(key, nextId);
            return nextId;
        }

        internal static string GetKey(int id)
        {
            return $"{Key}.#.{id}";
        }

        protected string ToJson(FavoriteDb favorite)
        {
            if(favorite == null)
                return null;

            return JsonConvert.SerializeObject(favorite);
        }

        protected FavoriteDb FromJson(string json)
        {
            if(string.IsNullOrEmpty(json))
                return null;

            return JsonConvert.DeserializeObject<FavoriteDb>(json);
        }

        /// <summary>
        /// Shared key prefix; the lock and id set below are also static, so all instances see the
        /// same ids.
        /// </summary>
        private static string Key = "gandalf.favorite";
        private static readonly object _locker = new object();
        private static readonly HashSet<int> _favoriteIds = new HashSet<int>();
    }

    public class FavoritesDataAccessPersistenceFactory : IManagerFactory
    {
        public async System.Threading.Tasks.Task<object> CreateInstance()
        {
            var persistenceManager = await Singleton.Get<IPersistenceManager>();
            return new FavoritesDataAccessPersistence(persistenceManager);
        }

        public List<Type> Dependencies => new List<Type> {typeof(IPersistenceManager)};
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Auto;
    }
}
