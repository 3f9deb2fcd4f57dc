/*
 * Declares an item carrying a settable identifier of generic type T.
 */
namespace Gandalf.Classes
{
    public interface INavigationStateManagerItem<T>
    {
        T Id { get; set; }
    }
}
