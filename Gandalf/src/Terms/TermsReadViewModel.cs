/*
 * A terms view model for reading only. It builds a hidden, light-styled wizard header with a
 * terms-of-use title and a back button. When initialized from a navigation bundle, it clears both
 * scroll flags and hides the footer and its view.
 */
using Gandalf.Classes;
using Gandalf.Managers.TermsManager;
using Model;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Terms;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking;


namespace Gandalf.Terms
{
    public class TermsReadViewModel : TermsViewModel
    {       
        public TermsReadViewModel(IHearingModel hearingModel, ITermsManager termsManager, ITracker tracker)
            : base(hearingModel, termsManager, tracker)
        {
            Header = CreateHeader();
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            // Base initialization runs first so these assignments override whatever it set. The
            // header is built in the constructor instead, so it exists before this runs.
            base.InitFromBundle(parameters);
            IsScrollAtBottom = false;
            IsScrollNecesarry = false;
            ShowFooter = false;
            Footer.ShowView = false;
        }   

        private WizardStatusViewModel CreateHeader()
        {
            var header = WizardStatusViewModelFactory.Create(0, "progress_1", true);
            header.ShowView = false;
            header.ColorStyle =  ColorStyles.Light;
            header.Title = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
                Text = new StringsIds("EntryflowTitleTermsOfUse"),
            };

            // The back button is bound to this view model, which is why the header is created
            // inside the constructor and not in a static helper.
            header.AddBackButton(this);

            return header;
        }
    }
}
