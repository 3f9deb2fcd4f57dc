/*
 * Declares checking for, locating and removing the favorites SQLite database file.
 */
namespace Gandalf.Favorites
{
	public interface ISqlitePath
	{
		bool ExistsFavoritesDb();

		string PathToFavoritesDb();

		void RemoveFavoritesDb();
	}
}
