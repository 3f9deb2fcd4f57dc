/*
 * Holds the bindable state for one attenuation block on a favorites screen: a header label, a list
 * of slider view models and a visibility flag. Each setter goes through SetProperty, so bound
 * views hear of a change only when the value differs. The constructor gives the header a
 * light-theme body style, starts with an empty slider list and shows the block, leaving callers to
 * fill Sliders.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;

namespace Gandalf.ViewModels.Favorites
{
    public class AttenuationFavoriteViewModel : MvxViewModel
    {
        
        public LabelViewModel SubSectionHeader
        {
            get { return subSectionHeader; }
            set { SetProperty(ref subSectionHeader, value); }
        }

        public ObservableCollection<AdvancedFeatureSliderViewModel> Sliders
        {
            get { return sliders; }
            set { SetProperty(ref sliders, value); }
        }

        public bool Displayed
        {
            get { return displayed; }
            set { SetProperty(ref displayed, value); }
        }

        #region Privates Fields

        private LabelViewModel subSectionHeader;
        private ObservableCollection<AdvancedFeatureSliderViewModel> sliders;
        private bool displayed;

        #endregion

        public AttenuationFavoriteViewModel()
        {
            SubSectionHeader = new LabelViewModel()
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            // Starts empty; adding sliders to this collection notifies the view through the
            // collection itself, while replacing the whole collection raises Sliders.
            Sliders = new ObservableCollection<AdvancedFeatureSliderViewModel>();
            Displayed = true;
        }
    
    }
}
