/*
 * Collapsible section of the favorite details screen, made of a header inflated from a layout and
 * a FrameLayout content area below it. Binding to a SectionViewModel passes the header its own
 * view model, swaps the content layout according to the concrete content view model type, and
 * drives expansion. Expanding and collapsing only change this view's LinearLayout parameters, so
 * the parent LinearLayout does the actual resizing. The header always measures GetPxValue(50)
 * pixels high, and the content gets the rest of the given height.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using System;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("gandalf.droid.areas.home.favorite.SectionView")]
    public class SectionView : ViewGroupBase<SectionView, SectionViewModel>
    {
        private SectionHeaderView _sectionHeaderView;
        private FrameLayout _sectionContent;
        private SectionContentViewModel _sectionContentViewModel;
        private bool _isExpand;
        private LayoutInflater _inflater;
        private EventHandler _headerClickEventHandler;

        public SectionView(Context context) : base(context)
        {
            Initialize();
        }

        public SectionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SectionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            _inflater = LayoutInflater.From(Context);

            // Inflated with a null root, so no parent layout params apply; `as` gives null if the
            // layout root is not a SectionHeaderView.
            _sectionHeaderView = _inflater.Inflate(Resource.Layout.favorite_details_section_header, null) as SectionHeaderView;
            AddView(_sectionHeaderView);

            // Added after the header, so the header stays child 0 and the content frame child 1.
            _sectionContent = this.InitAndAdd<FrameLayout>();
        }

        protected override void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            _sectionHeaderView.MeasureWithSpec(measureSpecContainer.Width, MeasureSpecMode.Exactly, Context.GetPxValue(50), MeasureSpecMode.Exactly);
            // The content gets whatever height the header leaves: with a 600px spec and
            // GetPxValue(50) at 150, the content measures 450px.
            _sectionContent.MeasureWithSpec(measureSpecContainer.Width, MeasureSpecMode.Exactly, measureSpecContainer.Height - Context.GetPxValue(50), MeasureSpecMode.Exactly);
            // Spec sizes are used as-is regardless of their mode, so the parent must pass concrete
            // sizes.
            SetMeasuredDimension(measureSpecContainer.Width, measureSpecContainer.Height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _sectionHeaderView.Layout(0, 0, MeasuredWidth, _sectionHeaderView.MeasuredHeight);
            // The content starts at the header's bottom edge and fills the rest of the measured
            // height.
            _sectionContent.Layout(0, _sectionHeaderView.Bottom, MeasuredWidth, MeasuredHeight);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<SectionView, SectionViewModel> set)
        {
            // With no For, MvvmCross binds the header view model to the header's default binding
            // target.
            set.Bind(_sectionHeaderView).To(vm => vm.SectionHeaderViewModel);
            set.Bind().For(t => t.SectionContentViewModel).To(vm => vm.SectionContentViewModel);
            set.Bind().For(t => t.IsExpand).To(vm => vm.IsExpand);
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Enabled reaches the header and only the first content child, which is the single
                // inflated content layout.
                base.Enabled = value;
                _sectionHeaderView.Enabled = value;
                var child = _sectionContent.GetChildAt(0);
                if (child != null)
                {
                    child.Enabled = value;
                }
            }
        }

        public void SetHeaderClickEventHandler(EventHandler evnt)
        {
            // The previous handler is removed before the new one is stored, so repeated calls
            // leave exactly one handler attached; removing a null handler does nothing.
            _sectionHeaderView.HeaderClickEventHandler -= _headerClickEventHandler;
            _headerClickEventHandler = evnt;
            _sectionHeaderView.HeaderClickEventHandler += _headerClickEventHandler;
        }

        /// <summary>
        /// SetProperty callback for SectionContentViewModel; it decides from the field rather than
        /// the parameter.
        /// </summary>
        private void AddContentView(SectionContentViewModel sectionContentViewModel)
        {
            // A null content view model tears the section down: the header and the content child
            // lose their data contexts and are removed and disposed, then the frame itself is
            // removed and disposed.
            if (_sectionContentViewModel == null)
            {
                _sectionHeaderView.DataContext = null;
                RemoveView(_sectionHeaderView);
                _sectionHeaderView.Dispose();

                if (_sectionContent.ChildCount > 0)
                {
                    var child = _sectionContent.GetChildAt(0);
                    var childBinder = child as IMvxBindingContextOwner;
                    if (childBinder != null && childBinder.BindingContext != null)
                    {
                        childBinder.BindingContext.DataContext = null;
                    }
                    _sectionContent.RemoveView(child);
                    child.Dispose();
                }

                RemoveView(_sectionContent);
                _sectionContent.Dispose();

                return;
            }

            // The old content's DataContext is cleared before removal so its bindings stop
            // following the previous view model.
            var oldContent = _sectionContent.GetChildAt(0) as IMvxBindingContextOwner;
            if (oldContent != null && oldContent.BindingContext != null)
            {
                oldContent.BindingContext.DataContext = null;
            }
            _sectionContent.RemoveAllViews();

            // Exact type comparison: a subclass of these view models matches no branch, and the
            // content area stays empty.
            if (_sectionContentViewModel.GetType() == typeof(SectionRenameViewModel))
            {
                (InflateAndReturnView(Resource.Layout.favorite_details_section_rename) as IMvxBindingContextOwner).BindingContext.DataContext = sectionContentViewModel;
            }
            else if (_sectionContentViewModel.GetType() == typeof(SectionLocationViewModel))
            {
                (InflateAndReturnView(Resource.Layout.favorite_details_section_location) as IMvxBindingContextOwner).BindingContext.DataContext = sectionContentViewModel;
            }
            else if (_sectionContentViewModel.GetType() == typeof(SectionSummaryViewModel))
            {
                (InflateAndReturnView(Resource.Layout.favorite_details_section_summary) as IMvxBindingContextOwner).BindingContext.DataContext = sectionContentViewModel;
            }
        }

        private View InflateAndReturnView(int resourseLayout)
        {
            // The layout is inflated without a root and then added, so the frame gives it default
            // layout params.
            var view = _inflater.Inflate(resourseLayout, null);
            _sectionContent.AddView(view);
            return view;
        }

        private void ExpandView()
        {
            // Height 0 with weight 1 makes the section take the free space left in the parent
            // LinearLayout.
            LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, 0, 1);
            _sectionHeaderView.IsExpand = true;
        }

        private void CollapseView()
        {
            // Collapsed, the section is fixed at header height with weight 0, so the content is
            // cut off.
            LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, Context.GetPxValue(50), 0);
            _sectionHeaderView.IsExpand = false;
        }

        public bool IsExpand
        {
            get
            {
                return _isExpand;
            }
            set
            {
                this.SetProperty(ref _isExpand, value, obj =>
                {
                    // A disabled section collapses even when IsExpand is true.
                    if (Enabled && _isExpand)
                    {
                        ExpandView();
                    }
                    else
                    {
                        CollapseView();
                    }
                }, nameof(IsExpand));
            }
        }

        public SectionContentViewModel SectionContentViewModel
        {
            get
            {
                return _sectionContentViewModel;
            }
            set
            {
                // Setting the content view model rebuilds the content area through AddContentView.
                this.SetProperty(ref _sectionContentViewModel, value, AddContentView, nameof(SectionContentViewModel));
            }
        }
    }
}
