/*
 * Declares applying a favorite, deselecting all, and toggling one favorite's selection.
 */
namespace Gandalf.Favorites
{
	public interface IFavoriteExecuter
	{
		void ApplyFavorite(Favorite favorite);
		void DeselectFavorites();
		void ToggleSelectFavorite(Favorite favorite, bool toggleSelect);
	}
}
