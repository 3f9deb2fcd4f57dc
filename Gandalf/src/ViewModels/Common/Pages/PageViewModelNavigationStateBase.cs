/*
 * Navigation state for a page flow; opt-in JSON serialization writes only Id. The object holds the
 * launching view models and step counters, and raises Closed when HandleFlowClosed is called.
 */
using System;

using Common;

using MvvmCross.Core.ViewModels;

using Newtonsoft.Json;

using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class PageViewModelNavigationStateBase : INavigationStateManagerItem<Guid>, IDisposable
    {
        #region Events

        public event EventHandler Closed;

        private void OnClosed()
        {
            this.Closed.Raise(this);
        }

        #endregion

        public IMvxViewModel Launcher { get; set; }
        public IMvxViewModel LauncherParent { get; set; }
        public int NumberOfSteps { get; set; }
        public int CurrentStep { get; set; }

        [JsonProperty] public Guid Id { get; set; }

        /// <summary>
        ///     Helper method that triggers the Closed event
        /// </summary>
        public void HandleFlowClosed()
        {
            this.OnClosed();
        }

        #region IDisposable

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Only explicit disposal clears the Closed subscribers and the launcher reference. The
        /// finalizer passes false and returns early, because other managed objects may already be
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            this.Closed = null;
            this.Launcher = null;
        }

        ~PageViewModelNavigationStateBase()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
