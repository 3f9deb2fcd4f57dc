/*
 * Holds the look of one ring in the animated alert: stroke color, stroke width, radius and the
 * largest scale it grows to. Color, width and scale raise PropertyChanged under the calling
 * property's name, which CallerMemberName supplies. Radius does not raise it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common;

namespace Gandalf.ViewModels.Common
{
    public class AnimatedAlertRingViewModel : INotifyPropertyChanged
    {
        private GNColor strokeColor;
        private float strokeWidth;
        private float maxScale;
        private float radius;
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged.Raise(this, name);
        }

        public GNColor StrokeColor
        {
            get => strokeColor;
            set
            {
                strokeColor = value;
                OnPropertyChanged();
            }
        }

        public float StrokeWidth
        {
            get => strokeWidth;
            set
            {
                strokeWidth = value;
                OnPropertyChanged();
            }
        }

        public float Radius
        {
            get => radius;
            // Raises no notice, so a binding sees a new radius only when it next reads it.
            // AnimatedAlertViewModel sets it in its initializers.
            set => radius = value;
        }

        public float MaxScale
        {
            get => maxScale;
            set
            {
                maxScale = value;
                OnPropertyChanged();
            }
        }
    }
}
