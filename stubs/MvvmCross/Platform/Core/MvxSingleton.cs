// Stand-in for MvvmCross 5.1 (not served): a base class whose newest instance is reachable statically.
namespace MvvmCross.Platform.Core
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }

        public static TInterface Instance { get; private set; }
    }
}
