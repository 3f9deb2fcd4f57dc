/*
 * Holds the bindable state for a slider with a mute toggle: icons and tints for the muted and
 * unmuted states, left and right labels, visibility flags, a mute command and a nested
 * SliderViewModel. Each setter stores the new value and raises a property change only when the
 * value differs, so bound views are notified only on real changes. Enabled and Adjustable are also
 * forwarded to the current Slider on every set. Nothing in the class changes Muted or runs
 * MuteUnmuteCommand itself; both are assigned from outside and only stored here.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;

namespace Gandalf.Home
{
    public class MuteSliderViewModel : MvxViewModel
    {
        #region fields

        private bool mutedIconHidden;
        private string unmutedIcon;
        private GNColor unmuteTint;
        private string mutedIcon;
        private GNColor mutedTint;
        private bool muted, enabled, adjustable;
        private SliderViewModel slider;
        private ICommand muteUnmuteCommand;
        /// <summary>
        /// Initial state: the left label and the whole control start visible, and the right label
        /// starts hidden.
        /// </summary>
        private bool visibleLeftLabel = true, visibleRightLabel, labelsVisible, visible = true;
        /// <summary>
        /// Labels are compared with Equals in their setters rather than !=, so what counts as a
        /// change follows StringsIds' own Equals.
        /// </summary>
        private StringsIds labelLeft, labelRight;

        #endregion

        /// <summary>
        /// Creating the slider and both labels here means Slider, LabelLeft and LabelRight return
        /// non-null objects before any setter runs. LabelsVisible starts true.
        /// </summary>
        public MuteSliderViewModel()
        {
            slider = new SliderViewModel();
            labelLeft = new StringsIds();
            labelRight = new StringsIds();
            labelsVisible = true;
        }

        #region properties

        public bool LabelsVisible
        {
            get
            {
                return labelsVisible;
            }
            set
            {
                if (labelsVisible != value)
                {
                    labelsVisible = value;
                    RaisePropertyChanged(() => LabelsVisible);
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // The value is pushed into Slider before the equality check, so the nested slider
                // is updated even when this model's value is unchanged. For example, suppose
                // Enabled is true and Slider is replaced by a new instance whose Enabled is false.
                // Setting Enabled = true again writes true into the new slider but raises no
                // Enabled change.
                Slider.Enabled = value;
                if (enabled != value)
                {
                    enabled = value;
                    RaisePropertyChanged(() => Enabled);
                }
            }
        }

        public bool Adjustable
        {
            get
            {
                return adjustable;
            }
            set
            {
                // This works like Enabled: the current Slider always receives the value, and a
                // property change is raised only when adjustable actually differs.
                Slider.Adjustable = value;
                if (adjustable != value)
                {
                    adjustable = value;
                    RaisePropertyChanged(() => Adjustable);
                }
            }
        }

        public SliderViewModel Slider
        {
            get
            {
                return slider;
            }
            set
            {
                // Replacing Slider does not copy Enabled or Adjustable into the new instance. Set
                // those again afterwards if the new slider must match.
                if (slider != value)
                {
                    slider = value;
                    RaisePropertyChanged(() => Slider);
                }
            }
        }

        /// <summary>
        /// This only stores the flag and notifies bindings. Nothing here derives it from Muted, so
        /// callers keep the two consistent.
        /// </summary>
        public bool MutedIconHidden
        {
            get
            {
                return mutedIconHidden;
            }
            set
            {
                if (mutedIconHidden != value)
                {
                    mutedIconHidden = value;
                    RaisePropertyChanged(() => MutedIconHidden);
                }
            }
        }

        public string UnmutedIcon
        {
            get
            {
                return unmutedIcon;
            }
            set
            {
                if (unmutedIcon != value)
                {
                    unmutedIcon = value;
                    RaisePropertyChanged(() => UnmutedIcon);
                }
            }
        }

        public GNColor UnmuteTint
        {
            get
            {
                return unmuteTint;
            }
            set
            {
                if (unmuteTint != value)
                {
                    unmuteTint = value;
                    RaisePropertyChanged(() => UnmuteTint);
                }
            }
        }

        public string MutedIcon
        {
            get
            {
                return mutedIcon;
            }
            set
            {
                if (mutedIcon != value)
                {
                    mutedIcon = value;
                    RaisePropertyChanged(() => MutedIcon);
                }
            }
        }

        public GNColor MutedTint
        {
            get
            {
                return mutedTint;
            }
            set
            {
                if (mutedTint != value)
                {
                    mutedTint = value;
                    RaisePropertyChanged(() => MutedTint);
                }
            }
        }

        /// <summary>
        /// Muted only records the state and notifies bindings. Icon and tint choices for each state
        /// are exposed separately, for the view to pick from.
        /// </summary>
        public bool Muted
        {
            get
            {
                return muted;
            }
            set
            {
                if (muted != value)
                {
                    muted = value;
                    RaisePropertyChanged(() => Muted);
                }
            }
        }

        public ICommand MuteUnmuteCommand
        {
            get
            {
                return muteUnmuteCommand;
            }
            set
            {
                if (muteUnmuteCommand != value)
                {
                    muteUnmuteCommand = value;
                    RaisePropertyChanged(() => MuteUnmuteCommand);
                }
            }
        }

        public StringsIds LabelLeft
        {
            get
            {
                return labelLeft;
            }
            set
            {
                // The comparison is made on the incoming value, so it runs value.Equals(labelLeft)
                // rather than the reverse.
                if (!value.Equals(labelLeft))
                {
                    labelLeft = value;
                    RaisePropertyChanged(() => LabelLeft);
                }
            }
        }

        public StringsIds LabelRight
        {
            get
            {
                return labelRight;
            }
            set
            {
                if (!value.Equals(labelRight))
                {
                    labelRight = value;
                    RaisePropertyChanged(() => LabelRight);
                }
            }
        }

        public bool VisibleLeftLabel
        {
            get
            {
                return visibleLeftLabel;
            }
            set
            {
                if (visibleLeftLabel != value)
                {
                    visibleLeftLabel = value;
                    RaisePropertyChanged(() => VisibleLeftLabel);
                }
            }
        }

        public bool VisibleRightLabel
        {
            get
            {
                return visibleRightLabel;
            }
            set
            {
                if (visibleRightLabel != value)
                {
                    visibleRightLabel = value;
                    RaisePropertyChanged(() => VisibleRightLabel);
                }
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            // Only code in the same assembly can change Visible. MvvmCross SetProperty stores the
            // value and raises the change notification only when the value differs, matching the
            // other setters.
            internal set
            {
                SetProperty(ref visible, value, nameof(Visible));
            }
        }

        #endregion
    }
}
