/*
 * Mirrors the favourite manager's Favorites collection as a bindable list of FavoriteViewModel
 * wrappers, one per favourite. Each wrapper is built from a null first argument, the favourite,
 * the hearing model and the manager. After the first snapshot, the list follows the source through
 * its CollectionChanged event and handles each action separately. Position-based actions rely on
 * both lists keeping the same order, while removals and replacements find wrappers by favourite
 * Id.
 */
using Gandalf.Favorites;
using Model;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Gandalf
{
    public class FavoritesViewModel: MvxViewModel
    {
        public FavoritesViewModel(IFavoriteManager favoriteManager, IHearingModel hearingModel)
        {
            _favoriteManager = favoriteManager ?? throw new System.ArgumentNullException(nameof(favoriteManager));
            _hearingModel = hearingModel ?? throw new System.ArgumentNullException(nameof(hearingModel));

            // The snapshot is taken before the handler is attached, so the handler only sees
            // changes made after it.
            this.Favorites = new ObservableCollection<FavoriteViewModel>(
                _favoriteManager.Favorites.Select(f => new FavoriteViewModel(null, f, _hearingModel, _favoriteManager)));

            _favoriteManager.Favorites.CollectionChanged += Favorites_CollectionChanged;
        }

        public ObservableCollection<FavoriteViewModel> Favorites { get; private set; }

        readonly IFavoriteManager _favoriteManager;
        readonly IHearingModel _hearingModel;

        /// <summary>
        /// Matches on Id rather than on reference and returns -1 when nothing matches. A wrapper
        /// whose Model is null never matches.
        /// </summary>
        int IndexOf(Favorite favorite)
        {
            var item = this.Favorites.FirstOrDefault(f => f.Model?.Id == favorite.Id);
            return item == null ? -1 : this.Favorites.IndexOf(item);
        }

        void Favorites_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New wrappers are appended at the end, whatever NewStartingIndex says.
                    foreach (var item in e.NewItems.OfType<Favorite>())
                    {
                        this.Favorites.Add(new FavoriteViewModel(null, item, _hearingModel, _favoriteManager));
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Uses the source's indices as they are, which works only while the two lists
                    // line up item by item.
                    this.Favorites.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var favorite in e.OldItems.OfType<Favorite>())
                    {
                        // If no wrapper has the removed Id, IndexOf returns -1 and RemoveAt
                        // throws.
                        this.Favorites.RemoveAt(IndexOf(favorite));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Zip pairs old and new items by position. When the two lists differ in
                    // length, the extra items are dropped.
                    foreach (var pair in e.OldItems.OfType<Favorite>().Zip(e.NewItems.OfType<Favorite>(), (o, n) => new { Old = o, New = n }))
                    {
                        // A replaced favourite whose Id has no view model here is skipped rather than
                        // added.
                        var index = IndexOf(pair.Old);
                        if (index >= 0)
                        {
                            var vm = new FavoriteViewModel(null, pair.New, _hearingModel, _favoriteManager);
                            // Assigning by index raises a Replace notification on this collection,
                            // so bound views update in place.
                            this.Favorites[index] = vm;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset carries no items, so the list is rebuilt from the manager's current
                    // contents.
                    this.Favorites.Clear();
                    foreach (var favorite in _favoriteManager.Favorites)
                    {
                        this.Favorites.Add(new FavoriteViewModel(null, favorite, _hearingModel, _favoriteManager));
                    }
                    break;
                default:
                    // Any other action value throws.
                    throw new System.IndexOutOfRangeException();
            }
        }
    }
}
