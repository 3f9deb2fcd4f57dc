// Stand-in for MvvmCross 5.1 (not served): view model base with the Init/ReloadState/Start life cycle.
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy();
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
        void SaveState(IMvxBundle state);
        void Prepare();
        Task Initialize();
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy()
        {
        }

        public void Init(IMvxBundle parameters)
        {
            InitFromBundle(parameters);
        }

        public void ReloadState(IMvxBundle state)
        {
            ReloadFromBundle(state);
        }

        public void SaveState(IMvxBundle state)
        {
            SaveStateToBundle(state);
        }

        public virtual void Start()
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls each public Init method with arguments read from the bundle by parameter name.
        /// </summary>
        protected virtual void InitFromBundle(IMvxBundle parameters)
        {
            this.CallBundleMethods("Init", parameters);
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
            this.CallBundleMethods("ReloadState", state);
        }

        /// <summary>
        /// Writes the simple properties of what each public parameterless SaveState method returns.
        /// </summary>
        protected virtual void SaveStateToBundle(IMvxBundle bundle)
        {
            var methods = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "SaveState" && m.GetParameters().Length == 0 && m.ReturnType != typeof(void));
            foreach (var method in methods)
            {
                foreach (var pair in method.Invoke(this, null).ToSimplePropertyDictionary())
                {
                    bundle.Data[pair.Key] = pair.Value;
                }
            }
        }
    }

    /// <summary>
    /// A view model that a navigation with a parameter initializes with it.
    /// </summary>
    public abstract class MvxViewModel<TParameter> : MvxViewModel
    {
        public abstract Task Initialize(TParameter parameter);
    }
}
