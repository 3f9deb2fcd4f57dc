/*
 * Kind of change carried by each favorite update event.
 */
namespace Gandalf.Favorites
{
    public enum FavoriteUpdatedAction
    {
        Inserted,
        Updated,
        Deleted,
    }
}
