/*
 * A relative layout for one help group entry, typed to HelpGroupsViewModel. Every constructor
 * paints the light theme background, and after inflation the icon image and header label are bound
 * to the group's HelpIconImage and Header.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Help;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    [global::Android.Runtime.Preserve(AllMembers = true)]
    [Register("LearningItemView")]
    public class LearningItemView : GNRelativeLayout<HelpGroupsViewModel>
    {
        public LearningItemView(Context context) : base(context)
        {
            Init(context);
        }

        public LearningItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public LearningItemView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        /// <summary>
        /// All three constructors share this, so the background is set whether the view is created
        /// in code or from XML.
        /// </summary>
        private void Init(Context context)
        {
            this.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // Bindings are made only if a data context already exists when inflation finishes. If
            // there is none, the image and header stay unbound.
            if (DataContext != null)
            {
                var helpImage = FindViewById<ImageControl>(Resource.Id.imageview_help);
                var headerControl = FindViewById<LabelControl>(Resource.Id.text_view_header);
                var layout = FindViewById<LearningItemView>(Resource.Id.layout_help);

                var set = this.CreateBindingSet<LearningItemView, HelpGroupsViewModel>();
                set.Bind(helpImage).To(s => s.HelpIconImage);
                set.Bind(headerControl).To(s => s.Header);
                set.Apply();
            }
        }
    }
}
