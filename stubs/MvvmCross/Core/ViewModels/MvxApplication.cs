// Stand-in for MvvmCross 5.1 (not served): the app object a setup initializes, and the app start.
namespace MvvmCross.Core.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    /// <summary>
    /// Initialize is where an app registers its services and its IMvxAppStart.
    /// </summary>
    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }
}
