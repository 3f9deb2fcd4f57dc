/*
 * Drives a tappable section header that shows a title, an icon and an up/down arrow, with colours
 * bound from a SectionHeaderViewModel. At bind time the view model's IsExpand sets the starting
 * state without animation. After that, the IsExpand property runs the animations: expanding fades
 * the background out and turns the arrow up, and collapsing reverses both. Each click first raises
 * HeaderClickEventHandler and then, only while Enabled is true, runs ToggleExpandCommand.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Shared;
using Gandalf.ViewModels.Favorites;
using Gandalf.Droid.Shared.TalriVia;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.Core;
using Gandalf.Droid.Shared.Graphics;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("favorite.details.SectionHeaderView")]
    public class SectionHeaderView
        : GNRelativeLayout<SectionHeaderViewModel>
    {
        #region Data attributes
        private Shared.ViewControls.ImageControl _icon;
        private Shared.ViewControls.LabelControl _title;
        private View _background;
        private UpDownArrowView _arrow;
        /// <summary>
        /// Backing flag for IsExpand; BindView sets it directly so the initial state does not
        /// trigger the animations.
        /// </summary>
        private bool _isExpand;
        #endregion

        #region Constructor

        public SectionHeaderView(Context context)
            : base(context)
        {
        }

        public SectionHeaderView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SectionHeaderView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        #endregion

        #region Public Methods

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _title = FindViewById<Shared.ViewControls.LabelControl>(Resource.Id.header_title);
            _icon = FindViewById<Shared.ViewControls.ImageControl>(Resource.Id.header_icon);
            _background = FindViewById<View>(Resource.Id.header_background);
            _arrow = FindViewById<UpDownArrowView>(Resource.Id.header_arrow);

            // Binds now if a data context already exists; otherwise DelayBind defers BindView
            // until the context is set.
            if (DataContext != null)
            {
                BindView();
            }
            else
            {
                this.DelayBind(BindView);
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Bind the view
        /// </summary>
        private void BindView()
        {
            if (DataContext == null)
            {
                return;
            }

            // Reads the state only once; later changes reach the view only by setting IsExpand.
            if (ViewModel.IsExpand)
            {
                _isExpand = true;
            }
            else
            {
                // Collapsed start: only the arrow direction is set, and the background keeps its
                // inflated alpha.
                _arrow.SetDirection(false);
            }

            var set = this.CreateBindingSet<SectionHeaderView, SectionHeaderViewModel>();
            set.Bind(_background).For("BackgroundColor").To(x => x.CollapsedBorderBackground.FillColor);
            set.Bind(_title).To(x => x.Title);
            set.Bind(_icon).To(p => p.Icon);
            set.Bind(_arrow).For(x => x.Color).To(x => x.Icon.CurrentColor);
            set.Apply();

            // Attached inside BindView, so clicks do nothing until the view has been bound.
            Click += OnClick;
            // Applied after the bindings so the expanded look does not wait on them; these are the
            // non-animated counterparts of ExpandView.
            if (_isExpand)
            {
                StartAsExpanded();  
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            // Listeners are notified on every click, even when Enabled is false and no toggle
            // follows.
            HeaderClickEventHandler?.Invoke(sender, e);
            if (!Enabled)
            {
                return;
            }
            // The view model passes itself as the command parameter.
            ViewModel.ToggleExpandCommand.Execute(ViewModel);
        }

        private void StartAsExpanded()
        {
            _background.Alpha = 0;
            _arrow.SetDirection(true);
        }

        private void ExpandView()
        {
            // Expanding fades the background out over 250 ms; CollapseView fades it back to fully
            // opaque over the same time.
            _background.Animate().Alpha(0).SetDuration(250).Start();
            _arrow.AnimateUp();
        }

        private void CollapseView()
        {
            _background.Animate().Alpha(1).SetDuration(250).Start();
            _arrow.AnimateDown();
        }
        #endregion

        #region Public Properties

        public bool IsExpand
        {
            get
            {
                return _isExpand;
            }
            set
            {
                // Setting the current value again is ignored, so animations run only on a real
                // change.
                if (_isExpand == value)
                {
                    return;
                }  
                _isExpand = value;
                if (_isExpand)
                {
                    ExpandView();
                }
                else
                {
                    CollapseView();
                }
            }
        }
        /// <summary>
        /// Overridden as a plain auto-property, so it keeps its own flag that OnClick checks,
        /// starting as true.
        /// </summary>
        public override bool Enabled { get; set; } = true;
        #endregion

        #region Events
        /// <summary>
        /// Raised with the original sender and event arguments from the header's own Click.
        /// </summary>
        public event EventHandler HeaderClickEventHandler;
        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler attached in BindView.
                Click -= OnClick;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
