/*
 * Base class for ROS pages that watches the shared hearing model and turns its DemoMode property
 * changes into an IsInDemoModeChanged event. It subscribes in the constructor, and Dispose(true)
 * unsubscribes and drops the model reference.
 */
using Cloud;
using Common;
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Platform;
using System;
using System.ComponentModel;

namespace Gandalf.ROS.Common
{
    public abstract class RosViewModelBase : RfxPageViewModel
    {
        IHearingModel hearingModel;
        public event EventHandler IsInDemoModeChanged;

        void OnIsInDemoModeChanged()
        {
            IsInDemoModeChanged.Raise(this, EventArgs.Empty);
        }

        protected RosViewModelBase() : base()
        {
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.PropertyChanged += HearingModel_PropertyChanged;
        }

        /// <summary>
        /// MvvmCross matches navigation values to Init parameters by name, so this parameter must
        /// keep the name rftId.
        /// </summary>
        public void Init(string rftId)
        {
            this.RftId = rftId;
        }

        protected string RftId { get; set; }

        protected bool IsInDemoMode => hearingModel.DemoMode;
        void HearingModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(hearingModel.DemoMode))
            {
                OnIsInDemoModeChanged();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit dispose removes the handler. The finalizer passes false, which
            // skips this block.
            if (disposing && hearingModel != null)
            {
                hearingModel.PropertyChanged -= HearingModel_PropertyChanged;
                hearingModel = null;
            }
        }

        ~RosViewModelBase()
        {
            Dispose(false);
        }
    }
}
