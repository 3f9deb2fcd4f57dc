/*
 * Lists outcomes of checking whether a favorite can be added; only IsPossible allows it.
 */
namespace Gandalf.Favorites
{
	public enum AddFavoriteEnumStatus
	{
		IsPossible,
		MaximumNumberExceeded,
		InAutoProgram,
		TwoDifferentPrograms,
		IsNotConnectedToHI,
		InDAI,
		InStreamerAndMixInActive
	}
}
