/*
 * Hosts a fixed-height footer bar that shows a centered pagination label and a row of toolbar
 * buttons, all driven by a FooterViewModel through MvvmCross bindings. Assigning the bound button
 * collection subscribes weakly to its changes, and each change tears down every ButtonControl and
 * rebuilds the set from the list. OnMeasure fixes the bar height, OnLayout places each button in
 * an equal-width slot or against an edge, and OnDraw strokes a border line along the top edge in
 * BorderColor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Factories;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;

namespace Gandalf.Droid.Shared.ViewControls
{
    public class FooterControl : ViewGroupBase<FooterControl, FooterViewModel>
    {
        /// <summary>
        /// Pixel height of the bar (48 converted by GetPxValue); OnMeasure and the button measure
        /// specs use it whatever height the parent offers.
        /// </summary>
        private int _defaultHeight;
        private int _borderHeight;

        private ObservableCollection<ToolbarButtonViewModel> _buttonList;
        private MvxNotifyCollectionChangedEventSubscription _buttonListListener;
        /// <summary>
        /// Child buttons in list order; OnLayout derives slot index and slot width from this list,
        /// not from the view models.
        /// </summary>
        protected List<ButtonControl> _buttonViews;

        private LabelControl _pagination;

        private PaginatorViewModel _paginatorViewModel;

        public FooterControl(Context context) : base(context)
        {
            Initialize();
        }

        public FooterControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FooterControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            _defaultHeight = Context.GetPxValue(48);
            _borderHeight = Context.GetPxValue(1);

            _pagination = this.InitAndAdd<LabelControl>();

            _buttonViews = new List<ButtonControl>();

            // ViewGroups skip OnDraw by default, so without this the top border line would never
            // be drawn.
            SetWillNotDraw(false);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<FooterControl, FooterViewModel> set)
        {
            set.Bind(this).For("BackgroundColor").To(vm => vm.FillColor);
            set.Bind(this).For(v => v.BorderColor).To(vm => vm.BorderColor);
            set.Bind(this).For(v => v.ButtonViewModelList).To(vm => vm.ButtonList);
            set.Bind(this).For(v => v.PaginatorViewModel).To(vm => vm.PaginatorViewModel);
            set.Bind(this).For("Visible").To(vm => vm.ShowView);
            set.Bind(this).For(v => v.BindTestIdentifier()).To(vm => vm.UITestID);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var totalWidth = MeasureSpec.GetSize(widthMeasureSpec);
            var totalHeight = _defaultHeight;

            // Children get an unspecified width so they report their natural size, and the exact
            // bar height so they fill it vertically.
            _pagination.Measure(MeasureSpec.MakeMeasureSpec(totalWidth, MeasureSpecMode.Unspecified),
                MeasureSpec.MakeMeasureSpec(totalHeight, MeasureSpecMode.Exactly));

            foreach (var view in _buttonViews)
            {
                view.Measure(MeasureSpec.MakeMeasureSpec(totalWidth, MeasureSpecMode.Unspecified),
                    MeasureSpec.MakeMeasureSpec(totalHeight, MeasureSpecMode.Exactly));
            }

            SetMeasuredDimension(totalWidth, totalHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _pagination.LayoutCenter(this);

            // The pagination label is already placed, so an empty or null button list still leaves
            // it visible.
            if (ButtonViewModelList == null || ButtonViewModelList.Count < 1) return;

            for (var i = 0; i < _buttonViews.Count; i++)
            {
                var view = _buttonViews[i];
                if (i >= ButtonViewModelList.Count) return;
                // Width is split evenly across the button views; e.g. MeasuredWidth 300 with 3
                // buttons gives slots of 100 and half-slots of 50.
                var buttonBounds = MeasuredWidth / _buttonViews.Count;
                var buttonHalfBounds = buttonBounds / 2;

                switch (view.HorizontalAlignment)
                {
                    // Left and Right pin the button to the bar's edge and ignore its slot, so two
                    // such buttons on one side overlap.
                    case Alignment.Left:
                        view.Layout(0, 0, view.MeasuredWidth, view.MeasuredHeight);
                        break;
                    case Alignment.Right:
                        view.Layout(MeasuredWidth - view.MeasuredWidth, 0, MeasuredWidth, view.MeasuredHeight);
                        break;
                    case Alignment.Center:
                    case Alignment.Stretch:
                        // Continuing the example, i = 1 centers at 100*1+50 = 150; a button
                        // measured 60 wide is laid out from 120 to 180.
                        var centerPosition = buttonBounds * i + buttonHalfBounds;
                        var leftBound = centerPosition - view.MeasuredWidth / 2;
                        var rigthBound = centerPosition + view.MeasuredWidth / 2;
                        view.Layout(leftBound, 0, rigthBound, view.MeasuredHeight);
                        break;
                }
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            using (var borderPaint = new Paint())
            {
                // The stroke width is the 1-unit border height from Initialize; the Paint is
                // disposed after this single draw.
                PaintFactory.SetupBorderPaint(borderPaint, _borderHeight);
                borderPaint.Color = BorderColor;

                canvas.DrawLine(0f, 0f, Width, 0f, borderPaint);
            }
        }

        private void ConfigureBindingAndEvents(ObservableCollection<ToolbarButtonViewModel> buttonList)
        {
            // The old subscription is dropped first so a replaced collection no longer triggers
            // rebuilds on this control.
            if (_buttonListListener != null)
            {
                _buttonListListener.Dispose();
                _buttonListListener = null;
            }

            if (buttonList != null)
                _buttonListListener = buttonList.WeakSubscribe(OnButtonsCollectionChanged);

            BindButtonList();
        }

        /// <summary>
        /// Any change, whatever its action, leads to a full rebuild rather than an incremental
        /// update.
        /// </summary>
        private void OnButtonsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            BindButtonList();
        }

        private void BindButtonList()
        {
            RemoveButtons();

            if (ButtonViewModelList == null) return;

            foreach (var model in ButtonViewModelList)
            {
                // Hamburger buttons are never shown in the footer, so the view list can be shorter
                // than the model list.
                if (model.ButtonType == ToolbarButtonType.HamburgerButton)
                    continue;

                var buttonControl = new ButtonControl(Context);

                AddView(buttonControl);

                // Each button binds to its own view model; its alignment is copied once here and
                // is read by OnLayout.
                buttonControl.DataContext = model;
                buttonControl.HorizontalAlignment = model.HorizontalAlignment;

                _buttonViews.Add(buttonControl);
            }
        }

        private void RemoveButtons()
        {
            foreach (var view in _buttonViews)
            {
                RemoveView(view);
                // Views are disposed as well as detached, so references held elsewhere through
                // ButtonViews become unusable after a rebuild.
                view.Dispose();
            }

            _buttonViews.Clear();
        }

        public void AddButtonsFromSplashScreen(ObservableCollection<ToolbarButtonViewModel> buttonList)
        {
            // Writing the field directly bypasses the setter, so no change subscription is made
            // and BindButtonList does not run; the list must be non-null.
            _buttonList = buttonList;

            // Unlike BindButtonList, existing buttons are not removed first, no type is skipped,
            // and values are copied once instead of bound, so later model changes are not
            // reflected.
            for (var i = 0;  i < ButtonViewModelList.Count; i++)
            {
                var buttonControl = new ButtonControl(Context);
                var item = ButtonViewModelList[i];

                buttonControl.ImageSrc = item.Icon.IconName;
                buttonControl.Label.Text = item.Label.Text.Text;
                buttonControl.Label.SetTextStyle(item.Label.FontStyle);
                buttonControl.NormalColor = item.NormalColor;
                buttonControl.PressedColor = item.PressedColor;
                buttonControl.DisabledColor = item.DisabledColor;
                buttonControl.SetupPaddingOnChildrenViews();

                AddView(buttonControl);

                _buttonViews.Add(buttonControl);
            }
        }

        public ObservableCollection<ToolbarButtonViewModel> ButtonViewModelList
        {
            get { return _buttonList; }
            set
            {
                // ConfigureBindingAndEvents is the callback SetProperty receives for this
                // assignment.
                this.SetProperty(ref _buttonList, value, ConfigureBindingAndEvents);
            }
        }

        public List<ButtonControl> ButtonViews
        {
            get { return _buttonViews; }
        }

        public PaginatorViewModel PaginatorViewModel
        {
            get
            {
                return null;
            }
            set
            {
                // Only the paginator's label model reaches the pagination control; a null
                // paginator clears its DataContext through the null-conditional.
                this.SetProperty(ref _paginatorViewModel, value, (model) => _pagination.DataContext = model?.PaginatorLabel);
            }
        }

        /// <summary>
        /// Read by OnDraw on each draw; setting it does not itself request a redraw.
        /// </summary>
        public Color BorderColor { get; set; }
    }
}
