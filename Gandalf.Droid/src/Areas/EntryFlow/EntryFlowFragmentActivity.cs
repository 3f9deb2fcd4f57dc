/*
 * Shows the entry-flow scan overview screen. It inflates one layout, binds its controls to a scan
 * overview view model, and gives the inherited header and footer the current EntryFlowViewModel's
 * WizardStatus and Footer. Header and footer setup runs when the first content view is built and
 * again whenever UpdateFooterButtonsWithViewModel receives a view model. Close hides the whole
 * screen and stops further header and footer updates. Two public properties, driven only by
 * bindings, start or stop the spinner animation and open the system Bluetooth settings.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using Gandalf.Droid.Shared.ViewControls;
using System;
using Gandalf.Droid.Shared.Activities;
using Gandalf.ViewModels.EntryFlow;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Areas.EntryFlow
{
    public class EntryFlowFragmentActivity : NavigationActivity<EntryFlowViewModel>
    {

        /// <summary>
        /// Holds the latest view model passed to UpdateFooterButtonsWithViewModel.
        /// GetFirstContentViewToInject prefers it over ViewModel when it is set.
        /// </summary>
        private EntryFlowViewModel _newViewModel;
        private View _view;
        /// <summary>
        /// Close clears this flag so that later SetupHeaderAndFooter calls return at once. Nothing
        /// in this class sets it back to true.
        /// </summary>
        private bool _evaluateHeaderAndFooter = true;
        private bool _showAnimation = false;
		private bool _showBondedDevice = false;
        private AnimationDrawable _spinnerAnimation;
        
        private ImageControl _spinnerControl;
        private LinearLayout _contentLayout;
        private AlertLabelControl _alertControl;
        private ImageControl _imageControl;
        private LabelControl _titleControl;
        private RelativeLayout _outerLayout;
        private LabelControl _descriptionLabelControl;
        private ButtonControl _showHiRebootVideoButtonControl;

        public EntryFlowFragmentActivity() : base()
        {
            AnimateTransition = false;
        }

        /// <summary>
        /// The base method is not called, so the back key does nothing on this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            
        }
        
        public override bool Close(IMvxViewModel viewModel)
        {
            // Everything is hidden before base.Close runs, so the leaving screen shows no header,
            // footer or content.
            _outerLayout.Visibility = ViewStates.Invisible;
            _header.Visibility = ViewStates.Invisible;
            _footer.Visibility = ViewStates.Invisible;
            
            //trouble with spin the arrows (so hide them)
            _evaluateHeaderAndFooter = false;

            return base.Close(viewModel);
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Window features must be requested before any content is set, so this call comes
            // before base.OnCreate.
            this.Window.RequestFeature(WindowFeatures.ContentTransitions);
            // Keeps the display on while this activity's window is visible.
            this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            base.OnCreate(bundle);

            this.Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor(1f));
        }

        protected override void OnResume() 
		{
			base.OnResume();
            // This writes the field directly rather than the property, so resuming never opens the
            // Bluetooth settings.
            _showBondedDevice = false;
		}

        protected override View GetFirstContentViewToInject()
        {
            // Wires the header and footer before the layout is inflated, falling back to ViewModel
            // when no newer view model has arrived.
            SetupHeaderAndFooter( _newViewModel != null? _newViewModel: ViewModel);

            _view = this.BindingInflate(Resource.Layout.entryflow_hi_scanoverview_activity, null);
            BindView(_view);
            return _view;
        }

        protected override string GetFragmentTag(MvxViewModelRequest request, Bundle bundle, Type fragmentType)
        {
            return base.GetFragmentTag(request, bundle, fragmentType);
        }

        protected override void UpdateFooterButtonsWithViewModel(IMvxViewModel viewModel)
        {

            // The as cast yields null for any other view model type, and SetupHeaderAndFooter then
            // leaves the header and footer unchanged.
            _newViewModel = viewModel as EntryFlowViewModel;
            SetupHeaderAndFooter(_newViewModel);

        }

        private void SetupHeaderAndFooter(EntryFlowViewModel pageViewModelBase)
        {

            if (_evaluateHeaderAndFooter == false)
            {
                return;
            }

            if (pageViewModelBase != null)
            {
                if (_footer != null)
                {
                    _footer.DataContext = pageViewModelBase.Footer;
                }

                if (_header != null)
                {
                    _header.DataContext = pageViewModelBase.WizardStatus;
                    // The header and its Status child are both bound to the same WizardStatus
                    // object.
                    _header.Status.DataContext = pageViewModelBase.WizardStatus;
                }
            }
        }

        private void BindView(View fragmentView)
        {
            var set = this.CreateBindingSet<EntryFlowFragmentActivity, PairingFlowScanOverviewViewModel>();
            
            _outerLayout = fragmentView.FindViewById<RelativeLayout>(Resource.Id.PairingFlow_ScanOverview_Layout);
            _outerLayout.Visibility = ViewStates.Visible;

            _spinnerControl = fragmentView.FindViewById<ImageControl>(Resource.Id.PairingFlow_ScanOverview_Spinner);
            _contentLayout = fragmentView.FindViewById<LinearLayout>(Resource.Id.PairingFlow_ScanOverview_Content);
            _alertControl = fragmentView.FindViewById<AlertLabelControl>(Resource.Id.PairingFlow_ScanOverview_AlertLabel);
            _imageControl = fragmentView.FindViewById<ImageControl>(Resource.Id.PairingFlow_ScanOverview_Image);
            _titleControl = fragmentView.FindViewById<LabelControl>(Resource.Id.PairingFlow_ScanOverview_Title);
            // This uses _view rather than fragmentView. When called from
            // GetFirstContentViewToInject these are the same view, because _view is assigned
            // first.
            _descriptionLabelControl = _view.FindViewById<LabelControl>(Resource.Id.PairingFlow_ScanOverview_DescriptionLabel);
            _showHiRebootVideoButtonControl = _view.FindViewById<ButtonControl>(Resource.Id.PairingFlow_ScanOverview_ShowLinkRebootVideoButton);
            
            set.Bind(_contentLayout).For("BackgroundColor").To(vm => vm.LabelBackgroundColor);
            set.Bind(_alertControl).To(vm => vm.StatusLabel);
            set.Bind(_titleControl).For("BackgroundColor").To(vm => vm.LabelBackgroundColor);
            set.Bind(_titleControl).To(vm => vm.TitleLabelModel);
            set.Bind(_imageControl).For("ImageSrc").To(vm => vm.HiCloseToMobileImage.IconName);
            set.Bind(_spinnerControl).To(vm => vm.SpinnerIcon);
            // ShowAnimation and ShowBondedDevice are public, as the binding engine sets only public
            // properties, and are set only through these bindings on IsScanning and HasBondedDevice.
            set.Bind(this).For(view => view.ShowAnimation).To(vm => vm.IsScanning);
            set.Bind(this).For(view => view.ShowBondedDevice).To(vm => vm.HasBondedDevice);
            // The spinner's visibility and ShowAnimation both follow IsScanning, so the spinner
            // animates only while it is shown.
            set.Bind(_spinnerControl).For("GNVisible").To(vm => vm.IsScanning);
            set.Bind(_showHiRebootVideoButtonControl).To(vm => vm.RebootButton);
            set.Bind(_descriptionLabelControl).To(vm => vm.DescriptionLabelModel);
            
            // Apply pushes the current source values into the targets, so the ShowAnimation and
            // ShowBondedDevice setters can already run here.
            set.Apply();
        }

        public bool ShowBondedDevice {
			get { return _showBondedDevice; }
			set {
				_showBondedDevice = value;
				// Every assignment of true opens the settings again, even when the value was
				// already true.
				if (_showBondedDevice) {
					OpenBluetoothSettings ();
				}
			}
		}

		private void OpenBluetoothSettings() {

			// Opens the system Bluetooth settings through the standard settings action.
			Intent intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);

			// NewTask is needed to start the activity in a new task.
			intent.SetFlags(ActivityFlags.NewTask);
            this.StartActivity(intent);
		}

		public bool ShowAnimation {
			get { return _showAnimation; }          
			set {
				_showAnimation = value;
                // The drawable is read again on each set, and the cast throws unless the spinner's
                // drawable is an AnimationDrawable. _spinnerControl must already be assigned,
                // which BindView does before Apply.
                _spinnerAnimation = (AnimationDrawable)_spinnerControl.Drawable;

                if (_showAnimation)
                {
                    _spinnerAnimation.Start();
                }
                else
                {
                    _spinnerAnimation.Stop();
                }
            }
		}
    }
}
