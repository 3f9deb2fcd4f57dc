/*
 * Builds a test screen for overriding left and right device name, firmware and private label id
 * values. The reset, read and apply buttons are bound to view model commands, and the enabled
 * state of each text field is bound to a view model flag. Two segment buttons pick segment 0 or 1,
 * and UpdateUi colours the fields and buttons to match the view model's SelectedSegment. UpdateUi
 * runs on creation, after a local segment change and after any view model property change. Any
 * edit in the six fields is reported to the view model.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Gandalf.ViewModels;
using Android.OS;
using Android.Text;
using MvvmCross.Core.ViewModels;
using Android.Graphics;

namespace Gandalf.Droid.Areas.TestPage
{
    [Register("gandalf.droid.areas.testpage.TestPage7Fragment")]
    public class TestPage7Fragment : MvxFragment<TestPage7ViewModel>
    {
        /// <summary>
        /// The segment buttons and the six fields are kept in fields because UpdateUi and the event
        /// handlers use them after OnCreateView returns.
        /// </summary>
        private Button _segment0Button;
        private Button _segment1Button;
        private EditText _leftDeviceName;
        private EditText _leftFirmware;
        private EditText _leftPrivateLabelId;
        private EditText _rightDeviceName;
        private EditText _rightFirmware;
        private EditText _rightPrivateLabelId;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.page_test_7, null);

            var screenTitleTextView = view.FindViewById<TextView>(Resource.Id.screenTitle);
            screenTitleTextView.Text = "Override HI Info";

            _segment0Button = view.FindViewById<Button>(Resource.Id.segment0);
            _segment1Button = view.FindViewById<Button>(Resource.Id.segment1);
            _segment0Button.Click += _segment0Button_Click;
            _segment1Button.Click += _segment1Button_Click;

            var resetButton = view.FindViewById<Button>(Resource.Id.resetButton);
            var readHiButton = view.FindViewById<Button>(Resource.Id.readHiButton);
            var applyButton = view.FindViewById<Button>(Resource.Id.applyButton);

            _leftDeviceName = view.FindViewById<EditText>(Resource.Id.leftDeviceName);
            _leftFirmware = view.FindViewById<EditText>(Resource.Id.leftFirmware);
            _leftPrivateLabelId = view.FindViewById<EditText>(Resource.Id.leftPrivateLabelId);
            _rightDeviceName = view.FindViewById<EditText>(Resource.Id.rightDeviceName);
            _rightFirmware = view.FindViewById<EditText>(Resource.Id.rightFirmware);
            _rightPrivateLabelId = view.FindViewById<EditText>(Resource.Id.rightPrivateLabelId);

            //Actions
            var set = this.CreateBindingSet<TestPage7Fragment, TestPage7ViewModel>();
            // Each action button's Click runs the matching view model command through the binding,
            // with no handler written in this class.
            set.Bind(resetButton).For("Click").To(vm => vm.OnResetValuesAction);
            set.Bind(readHiButton).For("Click").To(vm => vm.OnReadHiAction);
            set.Bind(applyButton).For("Click").To(vm => vm.OnApplyAction);

            //Segment Button Bindings
            set.Bind(_segment0Button).For("Click").To(vm => vm.OnSelectSegment0);
            // Each segment button runs its bound command and also the local Click handler attached
            // earlier, so a click reaches the view model both ways.
            set.Bind(_segment1Button).For("Click").To(vm => vm.OnSelectSegment1);

            //EditText Bindings
            set.Bind(_leftDeviceName).For(t => t.Enabled).To(vm => vm.LeftDeviceNameEnabled).TwoWay();
            set.Bind(_leftFirmware).For(t => t.Enabled).To(vm => vm.LeftFirmwareEnabled).TwoWay();
            set.Bind(_leftPrivateLabelId).For(t => t.Enabled).To(vm => vm.LeftPrivateLabelIdEnabled).TwoWay();
            set.Bind(_rightDeviceName).For(t => t.Enabled).To(vm => vm.RightDeviceNameEnabled).TwoWay();
            set.Bind(_rightFirmware).For(t => t.Enabled).To(vm => vm.RightFirmwareEnabled).TwoWay();
            set.Bind(_rightPrivateLabelId).For(t => t.Enabled).To(vm => vm.RightPrivateLabelIdEnabled).TwoWay();
            set.Apply();

            //Add observers in order to change the button selection.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // One shared handler serves all six fields; it only signals that some value changed,
            // not which field or what text.
            _leftDeviceName.AfterTextChanged += OnAfterTextChanged;
            _leftFirmware.AfterTextChanged += OnAfterTextChanged;
            _leftPrivateLabelId.AfterTextChanged += OnAfterTextChanged;
            _rightDeviceName.AfterTextChanged += OnAfterTextChanged;
            _rightFirmware.AfterTextChanged += OnAfterTextChanged;
            _rightPrivateLabelId.AfterTextChanged += OnAfterTextChanged;

            //Apply these changes to the segments.
            UpdateUi();

            return view;
        }

        /// <summary>
        /// Any property change redraws the colours, whatever the property name, so segment changes
        /// made inside the view model also show up.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateUi();
        }

        void _segment1Button_Click(object sender, EventArgs e)
        {
            SegmentSelected(1);
        }

        void _segment0Button_Click(object sender, EventArgs e)
        {
            SegmentSelected(0);
        }

        /// <summary>
        /// Clicking the segment that is already selected does nothing, so the view model is not
        /// asked to select it again.
        /// </summary>
        void SegmentSelected(int selected)
        {
            if (selected == ViewModel.SelectedSegment)
            {
                return;
            }

            // The second argument is false on every call from this class; after the view model
            // updates, the colours are refreshed right away.
            ViewModel.SelectSegment(selected, false);

            UpdateUi();
        }

        void UpdateUi()
        {
            // With segment 0 the six fields get a transparent background; with any other value,
            // including 1, they turn gray.
            Color bgColorSelected = ViewModel.SelectedSegment == 0 ? Color.Transparent : Color.Gray;
            // Segment 0 selected gives button 0 gray and button 1 dark gray; segment 1 gives the
            // reverse, and any other value leaves both dark gray.
            Color segmentBgColorSelected = ViewModel.SelectedSegment == 0 ? Color.Gray : Color.DarkGray;
            Color segmentBgColorSelected1 = ViewModel.SelectedSegment == 1 ? Color.Gray : Color.DarkGray;

            //Segment
            _leftDeviceName.SetBackgroundColor(bgColorSelected);
            _leftFirmware.SetBackgroundColor(bgColorSelected);
            _leftPrivateLabelId.SetBackgroundColor(bgColorSelected);

            _rightDeviceName.SetBackgroundColor(bgColorSelected);
            _rightFirmware.SetBackgroundColor(bgColorSelected);
            _rightPrivateLabelId.SetBackgroundColor(bgColorSelected);

            _segment0Button.SetBackgroundColor(segmentBgColorSelected);
            _segment1Button.SetBackgroundColor(segmentBgColorSelected1);
        }

        void OnAfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // Called after every text edit, including changes made while the binding fills the
            // fields.
            ViewModel.TextFieldValueChanged();
        }
    }
}
