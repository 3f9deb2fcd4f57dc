using System.Collections.ObjectModel;

namespace Gandalf.Favorites
{
	/// <summary>
	/// Maintains a complete collection of Favorites and a manager to act as the gateway between the datalayer and the primary user interface for the Favorites functionality. 
	/// The FavoriteManager is only aware of which Favorites exist and how to create, read, update, delete (CRUD) these favorites. 
	/// Additional functionality like applying and toggling favorites etc is implemented in the following child classes.
	/// </summary>
	public interface IFavoriteManager
	{
		/// <summary>
		/// A collection of Favorites attributes stored for a given CyveZo brand for a given user. 
		/// Favorites defines a collection of hearing instrument settings that can be applied to the connected Hearing Instruments at the users discretion.
		/// </summary>
		ObservableCollection<Favorite> Favorites { get; }

		/// <summary>
		/// Checks the eligibility for adding a Favorite. A snapshot of all settings on the Connected HI can only be obtained in specific conditions and in defined valid situations.
		/// The method returns an AddFavoriteEnumStatus value, which represents the specific circumstance. 
		/// IsPossible, ie. the feature is usable, and represented as adding a Favorite is enabled. This is the only situation where snapshot can be taken.
		/// </summary>
		/// <returns>The add favorite.</returns>
		AddFavoriteEnumStatus CanAddFavorite();

		/// <summary>
		/// Checks for UI validation of a new favorite's name and of the free slots before adding.
		/// </summary>
		bool HasFavorites();
		bool HasRegionbasedFavorites();
		bool FavoritesFreeSlots();
		bool HasFriendlyNameMinLength(string friendlyName);
		bool HasFriendlyNameMaxLength(string friendlyName);
		bool IsFriendlyNameUnique(string friendlyName);

		/// <summary>
		/// Loads the favorites from DataLayer.
		/// </summary>
		void LoadFavorites();

		/// <summary>
		/// Creates a snapshot of all settings on the connected Hearing Aids. This is used when created a new Favorite and in Home screen when no Favorite has been selected and user make changes to the HI.
		/// </summary>
		/// <returns>The favorite snap shot from HI.</returns>
		Favorite CreateFavoriteSnapShotFromHI();

		/// <summary>
		/// Only to be used internally. Retrieves a Favorite, given its ID. Has an implementation for nullpointer because of some situations where the method is externally exposed to a viewmodel.
		/// </summary>
		/// <returns>The favorite.</returns>
		/// <param name="id">The given ID of the Favorite.</param>
		Favorite GetFavorite(int id);

		/// <summary>
		/// A method for fetching a specific Favorite, with regard to the currently selected HI Program. 
		/// </summary>
		/// <returns>The favorite based on selected HI program.</returns>
		/// <param name="hearingInstrument">Hearing instrument.</param>
		Favorite GetFavoriteBasedOnSelectedHIProgram(Model.IHearingInstrument hearingInstrument);

		/// <summary>
		/// Overrites a selected Favorite with the current settings on the HI. Is only used when a Favorite has been selected.
		/// </summary>
		/// <param name="favorite">The Favorite that has been selected and will be overwritten with the current settings.</param>
		void UpdateFavoriteBasedOnCurrentHISettings(Favorite favorite);

		/// <summary>
		/// Adds a new Favorite. Maintains the Entity in the primary collection, persists it to Storage and updates the data source in Storage with the new reference.
		/// </summary>
		/// <param name="favorite">The Favorite to add.</param>
		Favorite AddFavorite(Favorite favorite);

		/// <summary>
		/// Changes the referenced Favorite in the primary collection with the current state of the given Favorite, written to the Data Storage. 
		/// This method is used for overwriting, Isted and Selecting favorite.
		/// </summary>
		/// <param name="favorite">The Favorites with the updated state.</param>
		void UpdateFavorite(Favorite favorite);

		/// <summary>
		/// Deletes the referenced Favorite from the primary collection and from the Storage.
		/// </summary>
		/// <param name="favorite">The Favorite to delete.</param>
		void DeleteFavorite(Favorite favorite);

		/// <summary>
		/// Occasionally, Favorites may be written to the data storage prior to update. 
		/// As this data storage contains multiple references to the Favorites, it is neccessary to check for data integrity in these entries.
		/// </summary>
		void DeleteInconsistentFavorites();
	}
}
