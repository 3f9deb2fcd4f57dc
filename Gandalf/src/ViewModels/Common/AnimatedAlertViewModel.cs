/*
 * Builds a default animated alert made of two rings, a hidden alert icon and a tap action that
 * toggles animation. Both rings use the dark theme's alert color and a radius of 15. TapAction
 * receives the model to act on, and the default one flips that model's IsAnimating, which raises
 * its change notice.
 */
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    public class AnimatedAlertViewModel : MvxViewModel
    {
        private const string AlertIconName = "con_alert_m";
        private const float DefaultRadius = 15.0f;
        /// <summary>
        /// Evaluated once when the type is initialized and used for the rings of every instance.
        /// </summary>
        private static readonly GNColor DefaultStrokeColor = SharedThemeManager.DarkTheme.Alert;

        /// <summary>
        /// The collection instance is set once and the constructor fills it with the two rings.
        /// </summary>
        public ObservableCollection<AnimatedAlertRingViewModel> Rings { get; private set; } = new ObservableCollection<AnimatedAlertRingViewModel>();

        private IconViewModel alertIcon;
        private float animationDuration;
        private bool isAnimating;
        private System.Action<AnimatedAlertViewModel> tapAction;
        
        public AnimatedAlertViewModel()
        {
            // First ring uses a 1.5 stroke and a max scale of 1.5. The second ring is thinner at
            // 0.6 and scales further, to 2.0.
            AnimatedAlertRingViewModel first = new AnimatedAlertRingViewModel
            {
                StrokeColor = DefaultStrokeColor,
                StrokeWidth = 1.5f,
                MaxScale = 1.5f,
                Radius = DefaultRadius
            };
            AnimatedAlertRingViewModel second = new AnimatedAlertRingViewModel
            {
                StrokeColor = DefaultStrokeColor,
                StrokeWidth = 0.6f,
                MaxScale = 2.0f,
                Radius = DefaultRadius
            };
            
            Rings.Add(first);
            Rings.Add(second);

            AlertIcon = new IconViewModel
            {
                NormalColor = GNColor.Empty, //hides the icon unless it is overwritten
                IconName = AlertIconName
            };

            // With this default, the first tap turns IsAnimating from false to true and the next
            // turns it back. Assign TapAction to replace it.
            TapAction = (x) => 
            {
                x.IsAnimating = !x.IsAnimating;
            };

            // AnimationDuration raises no notice, so it should be set before a view reads it.
            AnimationDuration = 3.0f;
            IsAnimating = false;
        }
        
        public IconViewModel AlertIcon
        {
            get => alertIcon;
            set
            {
                alertIcon = value;
                RaisePropertyChanged(() => AlertIcon);
            }
        }

        public float AnimationDuration
        {
            get => animationDuration;
            set
            {
                animationDuration = value;
            }
        }

        public bool IsAnimating
        {
            get { return isAnimating; }
            set
            {
                isAnimating = value;
                RaisePropertyChanged(() => IsAnimating);
            }
        }

        public System.Action<AnimatedAlertViewModel> TapAction
        {
            get => tapAction;
            set
            {
                tapAction = value;
                RaisePropertyChanged(() => TapAction);
            }
        }
    }
}
