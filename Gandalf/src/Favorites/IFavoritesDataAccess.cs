using System.Collections.Generic;

namespace Gandalf.Favorites
{
	/// <summary>
	/// Kind of storage change reported by FavoriteUpdated.
	/// </summary>
	public enum FavoriteUpdatedAction
	{
		Inserted,
		Updated,
		Deleted
	}

	/// <summary>
	/// Lets listeners follow storage changes without depending on the data access type.
	/// </summary>
	public interface IFavoritesDataAccessEvents
	{
		event System.EventHandler<FavoriteUpdatedEventArgs> FavoriteUpdated;
	}

	/// <summary>
	/// Used for breaking dependency to the SQLite persistence type implementation, and also allows for unit testing
	/// </summary>
	public interface IFavoritesDataAccess
	{
		/// <summary>
		/// Data layer calls on FavoriteDb rows; SaveFavorite and DeleteFavorite return an int
		/// result.
		/// </summary>
		IEnumerable<FavoriteDb> GetFavorites();
		FavoriteDb GetFavorite(int id);
		int SaveFavorite(FavoriteDb item);
		int DeleteFavorite(int id);
		void DeleteAllFavorites();
	}
}
