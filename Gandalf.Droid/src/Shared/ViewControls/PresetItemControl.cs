/*
 * A list-item view shows a program preset's name, its icon, and either a small circular side label
 * or a TSG icon. After inflation, OnFinishInflate finds the child views and binds them to a
 * ProgramItemViewModel, waiting for the data context if there is none yet. The bound properties
 * IsSideVisible, IsTSGVisible and ProgramIconName each call ReflectTSGState, which decides which
 * badge shows and how much of the main icon is clipped. SideBackgroundColor reads and writes the
 * paint of one oval drawable that serves as the side label's background.
 */
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Interop;
using Gandalf.Classes;
using Gandalf.Droid.Areas.Main;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Extensions;
using Gandalf.Home.Program;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/PresetItemControl")]
    public class PresetItemControl : BindableLinearLayout<ProgramItemViewModel>
    {
        private AutosizeLabelControl _textView;
        private ImageControl _iconView;
        private LabelControl _sideLabel;
        private ImageControl _tsgIcon;
        /// <summary>
        /// Starts true, so the side label layout applies until the binding supplies SideVisible.
        /// </summary>
        private bool _isSideVisible = true;
        private bool _isTSGVisible;
        private string _programIconName;
        /// <summary>
        /// Created in Initialize, before inflation, so it already exists when OnFinishInflate
        /// assigns it to the side label.
        /// </summary>
        private ShapeDrawable _sideCircleBackground;

        public PresetItemControl(Context context) : base(context)
        {
            Initialize();
        }

        public PresetItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public PresetItemControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            _sideCircleBackground = new ShapeDrawable(new OvalShape());
            // Both intrinsic sizes come from GetPxValue(9), so the oval is round when shown at its
            // intrinsic size.
            _sideCircleBackground.SetIntrinsicHeight(Context.GetPxValue(9));
            _sideCircleBackground.SetIntrinsicWidth(Context.GetPxValue(9));
            _sideCircleBackground.Paint.Color = SideBackgroundColor;
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            _textView = FindViewById<AutosizeLabelControl>(Resource.Id.preset_item_control_text);
            _iconView = FindViewById<ImageControl>(Resource.Id.preset_item_control_icon);
            _sideLabel = FindViewById<LabelControl>(Resource.Id.preset_item_control_sidelabel);
            // The side label's background is the shared oval, so later SideBackgroundColor changes
            // recolor this circle.
            _sideLabel.Background = _sideCircleBackground;
            _sideLabel.SetTextColor(Color.Black);
            _tsgIcon = FindViewById<ImageControl>(Resource.Id.preset_item_control_tsg);

            // Binding needs a data context; when none is set yet, DelayBind defers BindView until
            // one arrives.
            if (DataContext != null)
            {
                BindView();
            }
            else
            {
                this.DelayBind(BindView);
            }
        }

        private void BindView()
        {
            // BindView returns early without a data context, so no binding set is built.
            if (DataContext == null)
            {
                return;
            }

            var set = this.CreateBindingSet<PresetItemControl, ProgramItemViewModel>();
            
            set.Bind(_textView).To(vm => vm.Name);
            set.Bind(_iconView).To(vm => vm.Icon);
            set.Bind(_tsgIcon).For("ImageSrc").To(s => s.TSGIcon);
            set.Bind(_tsgIcon).For("Tint").To(s => s.Icon.CurrentColor);
            set.Bind(_textView).For(tv => tv.Alpha).To(vm => vm.TitleAlpha);
            set.Bind(_sideLabel).For(t => t.Text).To(s => s.SideLabel.Text);
            set.Bind(_sideLabel).For(v => v.BindTestIdentifier()).To(s => s.SideLabel.UITestID);
            // The side circle takes its color from the name's CurrentColor, while the TSG tint
            // uses the icon's.
            set.Bind().For(t => t.SideBackgroundColor).To(p => p.Name.CurrentColor);
            set.Bind().For(t => t.IsSideVisible).To(s => s.SideVisible);
            set.Bind().For(t => t.IsTSGVisible).To(s => s.TSGVisible);
            set.Bind().For(t => t.ProgramIconName).To(s => s.Icon.IconName);
            set.Bind().For(v => v.Enabled).To(s => s.Enabled);
            
            set.Apply();
        }

        private void ReflectTSGState()
        {
            // The side label wins over the TSG icon: with IsSideVisible true, the clip is 0.54 on
            // both edges and the TSG icon is hidden, whatever IsTSGVisible is. This touches the
            // child views, so it needs OnFinishInflate to have run first.
            if (IsSideVisible)
            {
                _iconView.ClipTopRect = 0.54f;
                _iconView.ClipLeftRect = 0.54f;
                _sideLabel.Visibility = ViewStates.Visible;
                _tsgIcon.Visibility = ViewStates.Gone;
            }
            else
            {
                if(IsTSGVisible)
                {
                    // TSG only: the clip is 0.73 from the top and 0.64 from the left.
                    _iconView.ClipTopRect = 0.73f;
                    _iconView.ClipLeftRect = 0.64f;
                    _tsgIcon.Visibility = ViewStates.Visible;
                    _sideLabel.Visibility = ViewStates.Gone;
                }
                else
                {
                    // With neither badge visible, the clip is cleared and the full icon shows.
                    _iconView.ClipTopRect = 0;
                    _iconView.ClipLeftRect = 0;
                    _tsgIcon.Visibility = ViewStates.Gone;
                    _sideLabel.Visibility = ViewStates.Gone;
                }
            }
        }

        public bool IsTSGVisible
        {
            get => _isTSGVisible;
            // SetProperty is given ReflectTSGState as its callback, so the layout follows the
            // bound TSGVisible flag.
            set => this.SetProperty(ref _isTSGVisible, value, _ => ReflectTSGState());
        }

        public bool IsSideVisible
        {
            get => _isSideVisible;
            set => this.SetProperty(ref _isSideVisible, value, _ => ReflectTSGState());
        }

        public string ProgramIconName
        {
            get => _programIconName;
            set
            {
                _programIconName = value;
                // Unlike the other two setters, this one runs ReflectTSGState on every assignment.
                ReflectTSGState();
            }
        }

        public Color SideBackgroundColor
        {
            get => _sideCircleBackground.Paint.Color;
            set => _sideCircleBackground.Paint.Color = value;
        }
    }
}
