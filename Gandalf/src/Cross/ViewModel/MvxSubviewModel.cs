/*
 * Lets one view model hold child view models and replay its own MvvmCross lifecycle on them. Each
 * lifecycle override runs the base step first and then the same step on every child, in the order
 * the children were added. Init, ReloadState and SaveState hand their bundle to the base, and the
 * bundle hooks overridden here forward that same bundle to each child, so all children share one
 * bundle. Disposing disposes the children that implement IDisposable and empties the list.
 */
namespace Gandalf.Cross.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using MvvmCross.Core.ViewModels;

    /// <summary>
    /// Viewmodel class for a subviewmodel used by views in a master detail group.
    /// </summary>
    public class MvxSubviewModel : MvvmCross.Core.ViewModels.MvxViewModel, IDisposable
    {
        /// <summary>
        /// Child view models in insertion order; AddSubviewModel keeps duplicates out, so each
        /// child receives each lifecycle call once.
        /// </summary>
        private readonly List<IMvxViewModel> _subviewModels = new List<IMvxViewModel>();

        /// <summary>
        /// Destructor.
        /// </summary>
        ~MvxSubviewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose disposable subviewmodels.
        /// </summary>
        /// <param name="disposing">Not used.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Children that do not implement IDisposable are only dropped by the Clear below, and
            // after that the lifecycle overrides reach no child.
            foreach (var svm in _subviewModels.OfType<IDisposable>())
            {
                svm.Dispose();
            }

            _subviewModels.Clear();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            foreach (var svm in _subviewModels)
            {
                svm.ViewCreated();
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            foreach (var svm in _subviewModels)
            {
                svm.ViewAppearing();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            foreach (var svm in _subviewModels)
            {
                svm.ViewAppeared();
            }
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            foreach (var svm in _subviewModels)
            {
                svm.ViewDisappearing();
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            foreach (var svm in _subviewModels)
            {
                svm.ViewDisappeared();
            }
        }

        public override void ViewDestroy()
        {
            base.ViewDestroy();

            foreach (var svm in _subviewModels)
            {
                svm.ViewDestroy();
            }
        }

        /// <summary>
        /// This hides the base method rather than overriding it; children receive the parameters
        /// through InitFromBundle, which the base calls on every path. The same applies to
        /// ReloadState and SaveState.
        /// </summary>
        public void Init(IMvxBundle parameters)
        {
            base.Init(parameters);
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            foreach (var svm in _subviewModels)
            {
                // Each child's Init receives the container's whole bundle, not a part meant for
                // that child.
                svm.Init(parameters);
            }
        }

        public void ReloadState(IMvxBundle state)
        {
            base.ReloadState(state);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            foreach (var svm in _subviewModels)
            {
                svm.ReloadState(state);
            }
        }

        /// <inheritdoc />
        public override void Start()
        {
            base.Start();

            foreach (var svm in _subviewModels)
            {
                svm.Start();
            }
        }

        public void SaveState(IMvxBundle state)
        {
            base.SaveState(state);
        }

        protected override void SaveStateToBundle(IMvxBundle state)
        {
            base.SaveStateToBundle(state);

            foreach (var svm in _subviewModels)
            {
                // Each child writes into the same bundle the container's own state went into, one
                // after another in list order.
                svm.SaveState(state);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Children start initializing only after the base has finished and then run
            // concurrently; the task completes when all of them have, at once if there are none,
            // and faults if any child faults.
            await Task.WhenAll(_subviewModels.Select(svm => svm.Initialize()));
        }

        /// <summary>
        /// Adds a subviewmodel to the container.
        /// </summary>
        /// <param name="mvxViewModel"></param>
        public void AddSubviewModel(IMvxViewModel mvxViewModel)
        {
            // Contains uses the view models' equality, so adding one already present does nothing;
            // a child added after lifecycle steps have run does not receive those earlier calls.
            if (!_subviewModels.Contains(mvxViewModel))
            {
                _subviewModels.Add(mvxViewModel);
            }
        }

        /// <summary>
        /// Removes a subviewmodel from the container.
        /// </summary>
        /// <param name="mvxViewModel"></param>
        public void RemoveSubviewModel(IMvxViewModel mvxViewModel)
        {
            // Removing a child that is not in the list does nothing, and a removed child is not
            // disposed here.
            _subviewModels.Remove(mvxViewModel);
        }
    }
}
