/*
 * Stacks a status label over a GainControl in one frame. Both children fill the host, and the
 * label is added second, so it draws on top. OnPrepareControl gives the gain control the whole
 * view model and gives the label the view model's SatisfyLabelModel. It binds SatisfyVisible to
 * the in-progress flag, which dims the gain control and shows the label while that flag is true.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.GainControl
{
    [Register("GainControlHost")]
    public class GainControlHost : FrameLayoutBase<GainControlHost, GainViewModel>
    {
        GainControl gainControl;
        LabelControl satisfyMessage;
        /// <summary>
        /// Starts false, which matches the label being created invisible, so an initial false from
        /// the binding changes nothing.
        /// </summary>
        bool satisfyVisible;

        #region Constructors

        public GainControlHost(Context context) : base(context)
        {
            Initialize();
        }

        public GainControlHost(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public GainControlHost(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        #endregion

        #region Public Properties

        public GainControl GainControl 
        { 
            get => gainControl;    
        }

        #endregion

        #region Protected methods

        void Initialize()
        {
            CreateUI();
        }

        void CreateUI()
        {
            // Both children get MatchParent in both directions, so the label covers the gain
            // control completely.
            AddView(gainControl = new GainControl(Context), new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

            AddView(satisfyMessage = new LabelControl(Context), new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
            // Ten dp converted to pixels; at a density of 2 this gives 20 px top and bottom and 40
            // px left and right, since the horizontal padding is doubled.
            int padding = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Resources.DisplayMetrics);
            satisfyMessage.SetPadding(2 * padding, padding, 2 * padding, padding);
            satisfyMessage.SetMaxLines(10);
            // Invisible rather than Gone, so the label keeps its layout size while hidden.
            satisfyMessage.Visibility = ViewStates.Invisible;
            satisfyMessage.Gravity = GravityFlags.Center;
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<GainControlHost, GainViewModel> set)
        {
            // The gain control's data context is the host's own view model, not a child model.
            set.Bind(gainControl).For(m => m.DataContext).To(mn => mn);
            set.Bind(satisfyMessage).For(m => m.DataContext).To(mn => mn.SatisfyLabelModel);
            set.Bind().For(m => m.SatisfyVisible).To(mn => mn.SatifyInProgressVisible);
        }

        #endregion

        #region Public properties

        public bool SatisfyVisible 
        {
            get => satisfyVisible; 
            set
            {
                // Acts only on a real change, so repeated values from the binding cause no
                // redundant view updates.
                if(satisfyVisible != value)
                {
                    satisfyVisible = value;
                    if (satisfyVisible)
                    {
                        // Fades the gain control to 40% opacity so the message on top stands out.
                        gainControl.Alpha = 0.4f;
                        satisfyMessage.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        gainControl.Alpha = 1f;
                        satisfyMessage.Visibility = ViewStates.Invisible;
                    };
                }
            }
        }

        #endregion
    }
}
