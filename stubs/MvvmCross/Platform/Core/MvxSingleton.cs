// Stand-in for MvvmCross 5.1 (not served): a base class whose newest instance is reachable statically.
using System;
using System.Collections.Generic;

namespace MvvmCross.Platform.Core
{
    /// <summary>
    /// Every singleton made is kept until ClearAllSingletons forgets them all, as a new start of
    /// the app in the same process needs.
    /// </summary>
    public abstract class MvxSingleton
    {
        private static readonly List<Action> Clears = new List<Action>();

        protected static void OnClear(Action clear)
        {
            lock (Clears)
            {
                Clears.Add(clear);
            }
        }

        public static void ClearAllSingletons()
        {
            lock (Clears)
            {
                Clears.ForEach(clear => clear());
                Clears.Clear();
            }
        }
    }

    public abstract class MvxSingleton<TInterface> : MvxSingleton where TInterface : class
    {
        protected MvxSingleton()
        {
            Instance = this as TInterface;
            OnClear(() => Instance = null);
        }

        public static TInterface Instance { get; private set; }
    }
}
