/*
 * Shows a consent dialog as an MvvmCross dialog fragment bound to ConsentDialogViewModel, with a
 * title, a message, a background colour, a close icon, a row of buttons and a loading spinner.
 * OnCreateView inflates the layout and binds these controls. When the main-thread dispatcher
 * raises RefreshViewModelCalled, the handler waits for the view to exist, swaps in the new view
 * model and binds the same controls again. OnStart removes the dimming and can move the window to
 * a vertical offset from the view model. The close icon dismisses the dialog, and ShowAnimation
 * runs the spinner's frame animation while hiding the buttons.
 */
using System;

using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Consent.ViewModels;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Visibility;

namespace Gandalf.Droid.Areas.Consent.Fragments
{
  [Register("gandalf.droid.areas.consent.fragments.ConsentDialogFragment")]
  public class ConsentDialogFragment : MvxDialogFragment<ConsentDialogViewModel>
  {
    /// <summary>
    /// Holds null when the dispatcher singleton is not an IGNViewDispatcher, and then refresh
    /// events are never subscribed.
    /// </summary>
    private readonly IGNViewDispatcher GNDispatcher;
    /// <summary>
    /// Combined with the 200 ms delay in OnRefreshViewModelCalled, a refresh waits at most 10 × 200
    /// ms = 2 s for the view.
    /// </summary>
    private const int MaxRetries = 10;
    private int noOfRetries;
    /// <summary>
    /// Assigned in OnCreateView; the refresh handler polls this field to know when it can bind.
    /// </summary>
    private View view;
    private bool showAnimation;
    private AnimationDrawable spinnerAnimation;
    private ImageControl spinnerControl;
    private MvxInvertedVisibilityValueConverter invertedVisibilityConverter;
    private HorizontalEqualLayout buttonsContainer;
    private ImageView closeImg;

    public ConsentDialogFragment()
    {
      // The subscription made here is removed in OnDestroy.
      GNDispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;

      if (GNDispatcher != null)
      {
        GNDispatcher.RefreshViewModelCalled += OnRefreshViewModelCalled;
      }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // Sets up the binding context before BindingInflate so that bindings declared in the layout
      // attach to this fragment.
      base.EnsureBindingContextSet(savedInstanceState);

      invertedVisibilityConverter = new MvxInvertedVisibilityValueConverter();

      view = this.BindingInflate(Resource.Layout.gandalf_consent_dialog_fragment, container);

      closeImg = view.FindViewById<ImageView>(Resource.Id.closeImg);
      buttonsContainer = view.FindViewById<HorizontalEqualLayout>(Resource.Id.buttonsContainer);
      LabelControl title = view.FindViewById<LabelControl>(Resource.Id.titleLabel);
      LabelControl message = view.FindViewById<LabelControl>(Resource.Id.messageLabel);
      View line = view.FindViewById<View>(Resource.Id.line);

      MvxFluentBindingDescriptionSet<ConsentDialogFragment, ConsentDialogViewModel> set = this.CreateBindingSet<ConsentDialogFragment, ConsentDialogViewModel>();

      // Must run after view is assigned, because CreateSpinnerControl looks the spinner up in it.
      spinnerControl = CreateSpinnerControl(set);

     set.Bind(view)
        .For(v => v.BindTestIdentifier())
        .To(vm => vm.DialogUITestID);

      set.Bind(title)
        .To(vm => vm.TitleViewModel);

      set.Bind(view).For("BackgroundColor")
        .To(vm => vm.BackgroundColor)
        .WithConversion("DroidColorFromColor", null);

      set.Bind(message)
        .To(vm => vm.MessageViewModel);

      set.Bind(closeImg).For("Visible")
        .To(vm => vm.DisplayCloseIcon);

      set.Bind(buttonsContainer)
            .For(t => t.ItemsSource)
            .To(vm => vm.Buttons);

      buttonsContainer.ShowDividers = true;
      buttonsContainer.DividerColor = SharedThemeManager.LightTheme.Divider.ToDroidColor(1);
      buttonsContainer.ItemTemplateId = Resource.Layout.gandalf_consent_dialog_button_item;
      closeImg.Click += CloseImgClick;
      line.SetBackgroundColor(SharedThemeManager.LightTheme.Divider.ToDroidColor(1));

      // Applying the set pushes the current values, so the ShowAnimation setter can run here;
      // spinnerControl and buttonsContainer are already assigned above for that reason.
      set.Apply();

      return view;
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
      Dialog dialog = base.OnCreateDialog(savedInstanceState);
      dialog.Window.Attributes.WindowAnimations = Resource.Animation.shrink_dialog_animation;
      dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
      // Together with Cancelable = false, neither an outside touch nor Back closes the dialog,
      // which leaves the close icon or code calling Dismiss.
      dialog.SetCanceledOnTouchOutside(false);
      Cancelable = false;
      return dialog;
    }

    public override void OnStart()
    {
      base.OnStart();
      // Dialog is only valid after base.OnStart has created it.
      RemoveDimAroundDialog();
      // Positioning happens only when a view model exists and it supplies a YOffset.
      if (ViewModel != null)
        if (ViewModel.YOffset.HasValue)
          if (ViewModel.YOffset.HasValue)
            PositionDialogBasedOnVievModel();

      // OnStop clears closeImg, so when the fragment starts again the icon is found again and its
      // click handler is attached.
      if (closeImg == null && view != null)
      {
        closeImg = view.FindViewById<ImageView>(Resource.Id.closeImg);
        closeImg.Click += CloseImgClick;
      }
    }

    public override void OnDestroy()
    {
      if (GNDispatcher != null)
      {
        // Removing the handler keeps the dispatcher from holding this fragment and calling into it
        // after it is destroyed.
        GNDispatcher.RefreshViewModelCalled -= OnRefreshViewModelCalled;
      }

      base.OnDestroy();
    }

    public override void OnStop()
    {
      base.OnStop();

      // OnStop can run when closeImg is already null, and then there is nothing to detach.
      if (closeImg == null)
      {
        return;
      }

      closeImg.Click -= CloseImgClick;
      closeImg = null;
    }

    /// <summary>
    /// Because this is async void, exceptions thrown here reach no caller.
    /// </summary>
    private async void OnRefreshViewModelCalled(object sender, ViewModelEventArgs e)
    {
      // Resets the counter so every refresh gets its own full set of ten waits.
      noOfRetries = 0;

      while (view == null && noOfRetries < MaxRetries)
      {
        await Task.Delay(200);
        noOfRetries++;
      }
      // If the view is still null after the retries, the event is dropped and the current view
      // model stays.
      if (view != null)
      {
        // swap
        ViewModel = e.ViewModel as ConsentDialogViewModel;

        LabelControl title = view.FindViewById<LabelControl>(Resource.Id.titleLabel);
        LabelControl message = view.FindViewById<LabelControl>(Resource.Id.messageLabel);
        View line = view.FindViewById<View>(Resource.Id.line);
        closeImg = view.FindViewById<ImageView>(Resource.Id.closeImg);

        // A new binding set is built against the swapped ViewModel; the test identifier binding
        // from OnCreateView is not repeated here.
        MvxFluentBindingDescriptionSet<ConsentDialogFragment, ConsentDialogViewModel> set = this.CreateBindingSet<ConsentDialogFragment, ConsentDialogViewModel>();

        spinnerControl = CreateSpinnerControl(set);

        set.Bind(title)
            .To(vm => vm.TitleViewModel);

        set.Bind(view).For("BackgroundColor")
          .To(vm => vm.BackgroundColor)
          .WithConversion("DroidColorFromColor", null);

        set.Bind(message)
          .To(vm => vm.MessageViewModel);

        set.Bind(closeImg).For("Visible")
          .To(vm => vm.DisplayCloseIcon);

        set.Bind(buttonsContainer)
              .For(t => t.ItemsSource)
              .To(vm => vm.Buttons);

        buttonsContainer.ShowDividers = true;
        buttonsContainer.DividerColor = SharedThemeManager.LightTheme.Divider.ToDroidColor(1);
        buttonsContainer.ItemTemplateId = Resource.Layout.gandalf_consent_dialog_button_item;
        closeImg.Click += CloseImgClick;
        line.SetBackgroundColor(SharedThemeManager.LightTheme.Divider.ToDroidColor(1));

        set.Apply();
      }
    }

    private void RemoveDimAroundDialog()
    {
      Window window = Dialog.Window;
      WindowManagerLayoutParams windowAttributes = window.Attributes;
      // A dim amount of 0 with DimBehind set leaves the content behind the dialog at full
      // brightness.
      windowAttributes.DimAmount = 0.0f;
      windowAttributes.Flags |= WindowManagerFlags.DimBehind;
      window.Attributes = windowAttributes;
    }

    private void PositionDialogBasedOnVievModel()
    {
      
      Dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal);
      
      WindowManagerLayoutParams windowAttributes = Dialog.Window.Attributes;
      // Converts the offset from dp to pixels; for example, a YOffset of 40 at density 2.0 gives Y
      // = 80 px below the top, given the Top gravity above.
      windowAttributes.Y = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, ViewModel.YOffset.Value, Resources.DisplayMetrics);
      Dialog.Window.Attributes = windowAttributes;

    }
    private void CloseImgClick(object sender, EventArgs eventArgs)
    {
      Dismiss();
    }

    /// <summary>
    /// Binds the spinner image to SpinnerIcon, and both ShowAnimation and the spinner's visibility
    /// to ShowSpinner, then returns the spinner so that ShowAnimation can reach its drawable.
    /// </summary>
    private ImageControl CreateSpinnerControl(MvxFluentBindingDescriptionSet<ConsentDialogFragment, ConsentDialogViewModel> set)
    {
      ImageControl spinner = view.FindViewById<ImageControl>(Resource.Id.spinnerImage);
      set.Bind(spinner)
       .To(vm => vm.SpinnerIcon);

      set.Bind(this)
        .For(view => view.ShowAnimation)
        .To(vm => vm.ShowSpinner);

      set.Bind(spinner)
        .For("Visible")
        .To(vm => vm.ShowSpinner);

      return spinner;
    }

    public bool ShowAnimation
    {
      get => showAnimation;
      set
      {
        showAnimation = value;
        // Reads the drawable on every set so the current SpinnerIcon image is animated; the cast
        // throws InvalidCastException if that drawable is not an AnimationDrawable.
        spinnerAnimation = (AnimationDrawable)spinnerControl.Drawable;

        if (showAnimation)
        {
          spinnerAnimation.Start();
        }
        else
        {
          spinnerAnimation.Stop();
        }

        // The buttons are hidden while the spinner runs and shown again when it stops.
        buttonsContainer.Visibility = showAnimation ? ViewStates.Gone : ViewStates.Visible;
      }
    }
  }
}
