/*
 * Shows a nudging motivation popup as a dialog fragment bound to
 * NudgingMotivationalDialogViewModel. OnCreateDialog builds the themed, animated dialog.
 * OnCreateView then sets the binding context, inflates the layout and removes the title bar. It
 * also styles the button row and binds the title, message, image, colors and buttons to the view
 * model. The view fields are filled only in OnCreateView.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Nudging;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.Personal.Nudging
{
    [Register("gandalf.droid.areas.personal.nudging.NudgingMotivationDialogFragment")]
    [global::Android.Runtime.Preserve(AllMembers = true)]
    public class NudgingMotivationDialogFragment : MvxDialogFragment<NudgingMotivationalDialogViewModel>
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        LabelControl title, message;
        ImageControl imagectrl;
        CardView dlg;
        HorizontalEqualLayout buttonsContainer;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Uses the Dialog constructor that takes a theme resource id. The window's enter and
            // exit animations come from the DialogAnimation style.
            var dialog = new Dialog(Activity, 16973839);
            dialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimation;
            return dialog;
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The binding context has to exist before BindingInflate, or the inflated views would
            // have no view model to bind to.
            this.EnsureBindingContextSet(savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.NudgingMotivationDialogView, container);

            // Window features must be requested before the dialog gets its content, which a
            // DialogFragment sets after OnCreateView returns.
            Dialog.Window.RequestFeature(global::Android.Views.WindowFeatures.NoTitle);
            Cancelable = true;

            view.FindViewById<global::Android.Views.View>(Resource.Id.popupContainer).SetBackgroundColor(SharedThemeManager.DarkTheme.Background.ToDroidColor());

            title = view.FindViewById<LabelControl>(Resource.Id.textview_title);
            message = view.FindViewById<LabelControl>(Resource.Id.textview_message);
            imagectrl = view.FindViewById<ImageControl>(Resource.Id.imageview_image);
            dlg = view.FindViewById<CardView>(Resource.Id.card_view);

            buttonsContainer = view.FindViewById<HorizontalEqualLayout>(Resource.Id.buttonContainer);
            buttonsContainer.ShowDividers = true;
            buttonsContainer.DividerColor = SharedThemeManager.LightTheme.Divider.ToDroidColor();
            // Each entry of the bound Buttons list is shown with this item layout, separated by
            // dividers in the light theme's divider color.
            buttonsContainer.ItemTemplateId = Resource.Layout.NudgingMotivationDialogButtonItemView;

            var bindingSet = this.CreateBindingSet<NudgingMotivationDialogFragment, NudgingMotivationalDialogViewModel>();
            bindingSet.Bind(title).To(vm => vm.TitleViewModel);
            bindingSet.Bind(message).To(vm => vm.MessageViewModel);
            // ImageSrc and BackgroundColor are given as strings, so the binding engine finds these
            // target properties by name at runtime.
            bindingSet.Bind(imagectrl).For("ImageSrc").To(vm => vm.NudgingImage);
            bindingSet.Bind(buttonsContainer).For("BackgroundColor").To(vm => vm.ButtonBackgroundColor);
            bindingSet.Bind(dlg).For(v => v.CardBackgroundColor).To(vm => vm.BackgroundColor);
            bindingSet.Bind(buttonsContainer).For(v => v.ItemsSource).To(vm => vm.Buttons);

            bindingSet.Apply();

            return view;
        }
    }
}
