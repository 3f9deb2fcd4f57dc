// Stand-in for MvvmCross 5.1 (not served): runs actions on the UI thread.
using System;

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }

    /// <summary>
    /// Base of a platform's dispatcher; constructing one makes it
    /// MvxSingleton&lt;IMvxMainThreadDispatcher&gt;.Instance.
    /// </summary>
    public abstract class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxMainThreadDispatcher
    {
        public abstract bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }
}
