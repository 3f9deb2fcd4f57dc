/*
 * Favorite location origins and a manager that starts and stops region monitoring and handles
 * region-entered dialogs and program changes by favorite id.
 */
namespace Gandalf.Favorites
{
	using Model;

	public enum FavoriteOrigin
	{
		/// <summary>
		/// UserInteraction is 0, so an unset origin reads as user interaction.
		/// </summary>
		UserInteraction = 0,
		Geofence,
		AIAssistant,
    }

	public interface IFavoriteLocationManager
	{
		bool IsMonitoring { get; }

		/// <summary>
		/// Returns a bool, so starting monitoring can report that it did not start.
		/// </summary>
		bool StartMonitoring();
		void StopMonitoring();

		void FavoriteRegionEnteredDialog(int favoriteId);
		void FavoriteRegionEnteredChangeProgram(int favoriteId);
		void FavoriteRegionEnteredChangeProgramCancel(int favoriteId);
    }
}
