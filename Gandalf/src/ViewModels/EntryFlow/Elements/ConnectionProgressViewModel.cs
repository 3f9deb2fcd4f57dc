/*
 * Tracks the connection progress of a left and a right device side and publishes it to bound views
 * through property-change notifications. The constructor builds both side view models and a
 * default status label. When auto-update is on, it also subscribes to their PropertyChanged
 * events, so each Status change recomputes Success. Success and EnableCheckMark together produce
 * the derived ShowCheckMark, and both setters announce it again. Dispose removes the subscriptions
 * that auto-update added.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels.EntryFlow.Elements
{
    /// <summary>
    /// Overall connection progress for both sides; Success holds only when both sides report
    /// ConnectionSucceeded.
    /// </summary>
    public class ConnectionProgressViewModel : MvxViewModel, IDisposable
    {
        bool enableCheckMark;
        /// <summary>
        /// The default check icon uses the light theme's success colour, and the CheckMark setter
        /// can replace the whole icon object.
        /// </summary>
        IconViewModel checkMark = new IconViewModel
        {
            IconName = "con_middle_person_check",
            NormalColor = SharedThemeManager.LightTheme.Success
        };

        bool success;
        bool displayProgress;
        int progress;
        GNColor progressColor;
        LabelViewModel progressStatusLabel;

        /// <summary>
        /// With autoUpdate false, Success is never derived from the sides and must be set by the
        /// caller.
        /// </summary>
        public ConnectionProgressViewModel(bool autoUpdate = true)
        {
            LeftDeviceProgressViewModel = new DeviceConnectionProgressViewModel(ConnectionSide.Left);
            RightDeviceProgressViewModel = new DeviceConnectionProgressViewModel(ConnectionSide.Right);
			progressColor = SharedThemeManager.LightTheme.BackgroundDialog3;
            // The first label is built from the connection-progress UI test ID and an empty
            // string. Later text never edits this label, because SetStatusText swaps in a new one.
            ProgressStatusLabel = CreateDefaultProgressStatusLabel(new StringsIds(UITestIDs.ConnectionProgress,""));
            if (autoUpdate)
            {
                AttachEventHandlers();
            }
        }

        /// <summary>
        /// Every status label gets the ProgressSmall font style, and the text stays null when the
        /// argument is omitted.
        /// </summary>
        private LabelViewModel CreateDefaultProgressStatusLabel(StringsIds text = null)
        {
            return new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.ProgressSmall,
                Text = text
            };
        }

        public DeviceConnectionProgressViewModel LeftDeviceProgressViewModel { get; }

        public DeviceConnectionProgressViewModel RightDeviceProgressViewModel { get; }

        public bool EnableCheckMark
        {
            get
            {
                return enableCheckMark;
            }
            set
            {
                // Comparing first keeps bindings from hearing a change when the same value is
                // assigned again.
                if (value != enableCheckMark)
                {
                    enableCheckMark = value;
                    RaisePropertyChanged(() => EnableCheckMark);
                    // ShowCheckMark depends on EnableCheckMark and Success, so both setters raise
                    // it as well.
                    RaisePropertyChanged(() => ShowCheckMark);
                }
            }
        }

        public IconViewModel CheckMark
        {
            get
            {
                return checkMark;
            }
            set
            {
                // SetProperty stores the value and raises the notification only when it differs
                // from the current one.
                SetProperty(ref checkMark, value, nameof(CheckMark));
            }
        }

        public bool ShowCheckMark
        {
            get
            {
                // Example: if EnableCheckMark is true but one side is still Connecting, Success is
                // false and the check mark stays hidden.
                return EnableCheckMark && Success;
            }
        }

        public bool Success
        {
            get
            {
                return success;
            }
            
            set
            {
                // Auto-update fires this setter on every side Status change. The guard keeps
                // repeated equal results from raising notifications again.
                if (value != success)
                {
                    success = value;
                    RaisePropertyChanged(() => Success);
                    RaisePropertyChanged(() => ShowCheckMark);
                }
            }
        }

        public bool DisplayProgress
        {
            get { return displayProgress; }
            set
            {
                if (value != displayProgress)
                {
                    displayProgress = value;
                    RaisePropertyChanged(() => DisplayProgress);
                }
            }
        }

        public int Progress
        {
            get { return this.progress; }
            // Unlike the boolean properties, this setter raises Progress on every assignment, even
            // when the value is unchanged.
            set
            {
                this.progress = value;
                this.RaisePropertyChanged("Progress");
            }
        }

        public GNColor ProgressColor
        {
            get { return this.progressColor; }
            set
            {
                this.progressColor = value;
                this.RaisePropertyChanged("ProgressColor");
            }
        }

        public LabelViewModel ProgressStatusLabel
        {
            get { return this.progressStatusLabel; }
            // The setter is private, so callers can change the label only through SetStatusText.
            private set
            {
                this.progressStatusLabel = value;
                this.RaisePropertyChanged("ProgressStatusLabel");
            }
        }

        public bool HideErrors
        {
            get
            {
                // Reads true when either side hides errors; setting it writes the same value to
                // both sides.
                return this.LeftDeviceProgressViewModel.HideErrors ||
                       this.RightDeviceProgressViewModel.HideErrors;
            }
            set
            {
                this.LeftDeviceProgressViewModel.HideErrors = value;
                this.RightDeviceProgressViewModel.HideErrors = value;
            }
        }

        public void SetStatusText(StringsIds text)
        {
            // Bindings to ProgressStatusLabel receive a new instance with the default font rather
            // than a changed text on the old one.
            this.ProgressStatusLabel = this.CreateDefaultProgressStatusLabel(text);
        }

        /// <summary>
        /// Start the view in a clean slate state. 
        /// </summary>
        public void ResetState()
        {
            // Both sides are set back to Connecting, so when auto-update is on, Success is
            // recomputed as false.
            this.LeftDeviceProgressViewModel.Status = ConnectionStatus.Connecting;
            this.RightDeviceProgressViewModel.Status = ConnectionStatus.Connecting;
        }

        private void AttachEventHandlers()
        {
            // One handler serves both sides because it reads both statuses and ignores the sender.
            LeftDeviceProgressViewModel.PropertyChanged +=
                this.OnDeviceConnectionProgressViewModelPropertyChanged;
            RightDeviceProgressViewModel.PropertyChanged +=
                this.OnDeviceConnectionProgressViewModelPropertyChanged;
        }

        /// <summary>
        /// It uses the same method group as AttachEventHandlers, so it removes the subscriptions
        /// added there.
        /// </summary>
        private void DetachEventHandlers()
        {
            LeftDeviceProgressViewModel.PropertyChanged -=
                this.OnDeviceConnectionProgressViewModelPropertyChanged;
            RightDeviceProgressViewModel.PropertyChanged -=
                this.OnDeviceConnectionProgressViewModelPropertyChanged;
        }

        /// <summary>
        /// Example: left reports ConnectionSucceeded while right is still Connecting, so Success
        /// stays false. Once right also succeeds, Success becomes true, and ShowCheckMark follows
        /// if it is enabled.
        /// </summary>
        private void OnDeviceConnectionProgressViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Status changes matter; other property changes from the side view models are
            // ignored.
            if (e.PropertyName.Equals("Status"))
            {
                // Update success based on Status values
                this.Success =
                    LeftDeviceProgressViewModel.Status == ConnectionStatus.ConnectionSucceeded &&
                    RightDeviceProgressViewModel.Status == ConnectionStatus.ConnectionSucceeded;
            }
        }

        public void Dispose()
        {
            // Suppressing finalization means the finalizer will not later run Dispose(false) for
            // this instance.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Derived classes can override this to release their own resources. When disposing is
        /// false, this base version does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached only on explicit disposal; the finalizer path leaves the
                // side view models alone.
                DetachEventHandlers();
            }
        }

        /// <summary>
        /// This runs only when Dispose was never called. It passes false so the side view models
        /// and their events are left untouched during finalization.
        /// </summary>
        ~ConnectionProgressViewModel()
        {
            Dispose(false);
        }
    }
}
