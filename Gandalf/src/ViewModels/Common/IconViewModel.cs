/*
 * A bindable icon description: which image to show, whether it is mirrored or indeterminate, and
 * an optional frame animation. The animation is given by a base index, a frame count, a duration
 * and a flyback flag. SetupColors is empty, so icon colors come only from what callers assign.
 */
namespace Gandalf.ViewModels.Common
{
    public class IconViewModel : UISelectorViewModel
    {
        private string _iconName;
        private bool _isInderterminate = false;
        private bool _mirrored = false;

        private bool _animated = false;
        private int _animationImageBaseIndex = 0;
        private int _animationImageCount = 0;
        private float _animationDuration = 0.0f;
        private bool _animationFlyback = false;

        public string IconName
        {
            get { return _iconName; }
            set
            {
                // SetProperty returns true only on a real change, and only then does the icon name
                // also become the UI test identifier.
                if (SetProperty(ref _iconName, value))
                {
                    UITestID = value;
                }
            }
        }

        public bool IsIndeterminate
        {
            get => _isInderterminate;
            set => SetProperty(ref _isInderterminate, value);
        }

        public bool Mirrored
        {
            get => _mirrored;
            set => SetProperty(ref _mirrored, value);
        }

        public bool Animated
        {
            get => _animated;
            set => SetProperty(ref _animated, value);
        }

        /// <summary>
        /// For example, DeviceConnectionProgressViewModel's animated line uses base index 1, count
        /// 12 and duration 2.0.
        /// </summary>
        public int AnimationImageBaseIndex
        {
            get => _animationImageBaseIndex;
            set => SetProperty(ref _animationImageBaseIndex, value);
        }

        public int AnimationImageCount
        {
            get => _animationImageCount;
            set => SetProperty(ref _animationImageCount, value);
        }

        public float AnimationDuration
        {
            get => _animationDuration;
            set => SetProperty(ref _animationDuration, value);
        }

        public bool AnimationFlyback
        {
            get => _animationFlyback;
            set => SetProperty(ref _animationFlyback, value);
        }

        internal override void SetupColors()
        {
        }
    }
}
