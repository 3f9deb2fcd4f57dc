/*
 * Declares a settable flag telling whether a cached item is new.
 */
namespace Gandalf.Classes
{
    public interface ICacheItem
    {
        bool IsNew { get; set; }
    }
}
