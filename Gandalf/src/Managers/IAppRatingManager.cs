/*
 * Checks whether the store rating prompt can be shown, shows it, or resets it.
 */
namespace Gandalf.Managers
{
	using System.Threading.Tasks;

	public interface IAppRatingManager
	{
		bool CanShowStoreRating();
		Task ShowStoreRatingAsync();
		void ResetStoreRating();
	}
}
