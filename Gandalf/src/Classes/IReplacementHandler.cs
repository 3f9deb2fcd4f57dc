namespace Gandalf.Classes
{
    /// <summary>
    /// This interface is used when one wants to replace an item with another.
    /// Is intended to be used in an observable collection where this method 
    /// should be used when an item in the collection requires replacement.
    /// In this way the collection can still trigger some UI magic that places 
    /// the replacement item where it should be.
    /// Even if this is only a collection item at the moment, it should be free 
    /// from dirty logic for that.
    /// </summary>
    /// <typeparam name="T">The type of the replacement item.</typeparam>
    public interface IReplacementHandler<T>
    {
        // The Replace methods takes a new item as methods should be named as actions
        // instead of properties. This makes it clear that something happens.
        // Also must be sure that replacements happens as one action.
        // If the new item is given as a reference and it is then replaced, there will
        // be two action raised, one for the new motherload. Or there could be conditions where
        // the new motherload is received, some evil updates occur via other parts of the app, 
        // and then the replacement is called anyway by the damn collection manager.
        T Replace(T replacement);
    }
}
