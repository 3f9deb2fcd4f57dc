/*
 * Runs the edit-program screen. It inflates EditProgramLayout and binds the background and card
 * colours, header, program icon image and tint, clear-text icon and error label to
 * EditProgramViewModel. The name field is bound two-way to Name.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Areas.Home.ProgramOverview
{
    public class EditProgramActivity : GNBaseActivity<EditProgramViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditProgramLayout);

            var background = FindViewById<RelativeLayout>(Resource.Id.backgroundLayout);
            var cardView = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardView);
            var header = FindViewById<HeaderControl>(Resource.Id.headerControl);
            var programIconImageView = FindViewById<ImageView>(Resource.Id.programImageView);
            var programNameEditText = FindViewById<EditText>(Resource.Id.nameEditText);
            var errorLabel = FindViewById<LabelControl>(Resource.Id.errorLabelControl);
            var savedIconImage = FindViewById<ImageControl>(Resource.Id.savedIconImage);

            var bindingSet = this.CreateBindingSet<EditProgramActivity, EditProgramViewModel>();
            bindingSet.Bind(background).For("BackgroundColor").To(vm => vm.PageBackgroundColor).WithConversion("DroidColorFromColor");
            bindingSet.Bind(header).To(vm => vm.Header);
            bindingSet.Bind(cardView).For("CardBackgroundColor").To(vm => vm.CardViewBackgroundColor);
            bindingSet.Bind(programNameEditText).For(et => et.Text).To(vm => vm.Name).TwoWay();
            bindingSet.Bind(programIconImageView).For("ImageSrc").To(vm => vm.ImageName);
            bindingSet.Bind(programIconImageView).For("Tint").To(vm => vm.ImageColor);
            bindingSet.Bind(savedIconImage).To(vm => vm.ClearTextIcon);
            bindingSet.Bind(errorLabel).To(vm => vm.ErrorLabel);
            bindingSet.Apply();

            // Runs after Apply, so the cursor goes to the end of the bound name rather than into
            // an empty field.
            programNameEditText.SetSelection(programNameEditText.Length());
            // The active card-title font comes from the light theme, whatever colours the view
            // model supplies.
            programNameEditText.SetTextStyle(SharedThemeManager.LightTheme.FontStyles.CardTitle1EditActive);

            // Clearing Name in the view model empties the field through the two-way binding and
            // keeps the cursor logic above unaffected.
            savedIconImage.Click += (sender, e) =>
            {
                ViewModel.Name = string.Empty;
            };
        }
    }
}
