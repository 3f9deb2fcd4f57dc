/*
 * Fragments for the fitting-rating flow, all shown in the main frame of the parent view model. The
 * two choice pages share one base class. It binds the question and three choices by string
 * property paths that each subclass supplies. The satisfaction page adds one more binding through
 * the Bind hook. The uploading, thank-you and error pages only name their layouts.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.FittingRating;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.FittingRating
{
    /// <summary>
    /// A page of three choices (the satisfaction and compare pages): the question, each choice's
    /// icon, label and click area, bound by their paths on the page's view model.
    /// </summary>
    public abstract class FittingRatingChoicesFragment<TViewModel> : BaseFragment<TViewModel> where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// Both choice pages use this one layout, so it must hold the question, the three choice
        /// includes and the disclaimer text.
        /// </summary>
        protected override int ResourceLayoutId => Resource.Layout.fragment_fitting_rating_satisfaction;

        /// <summary>
        /// Needs at least three entries: entry i goes to the i-th include, in the order sad,
        /// neutral, happy.
        /// </summary>
        protected abstract string[] Choices { get; }

        protected abstract string Question { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            var set = this.CreateBindingSet<FittingRatingChoicesFragment<TViewModel>, TViewModel>();
            // Question is a property path, bound to the text view's default property.
            set.Bind(view.FindViewById(Resource.Id.text_question)).To(Question);
            var includes = new[] { Resource.Id.include_sad, Resource.Id.include_neutral, Resource.Id.include_happy };
            for (var i = 0; i < includes.Length; i++)
            {
                // Each include holds the same image_choice and text_choice ids; searching inside
                // the include keeps the three choices apart.
                var choice = view.FindViewById(includes[i]);
                // On the satisfaction page, for example, i = 0 binds the sad include's click to
                // "SadChoice.ClickCommand".
                set.Bind(choice).For("Click").To(Choices[i] + ".ClickCommand");
                set.Bind(choice.FindViewById(Resource.Id.image_choice)).To(Choices[i] + ".Icon");
                set.Bind(choice.FindViewById(Resource.Id.text_choice)).To(Choices[i] + ".Label");
            }

            // Called before Apply, so any bindings a subclass adds are applied with the rest.
            Bind(set, view);
            set.Apply();
            return view;
        }

        /// <summary>
        /// Adds nothing by default; the compare page keeps it that way.
        /// </summary>
        protected virtual void Bind(MvxFluentBindingDescriptionSet<FittingRatingChoicesFragment<TViewModel>, TViewModel> set, View view)
        {
        }
    }

    [MvxFragment(typeof(FittingRatingParentViewModel), Resource.Id.mainFrame)]
    [Register("gandalf.droid.areas.personal.fittingrating.FittingRatingSatisfactionFragment")]
    public class FittingRatingSatisfactionFragment : FittingRatingChoicesFragment<FittingRatingSatisfactionViewModel>
    {
        protected override string[] Choices => new[] { "SadChoice", "NeutralChoice", "HappyChoice" };

        protected override string Question => "RatingInfoText";

        protected override void Bind(MvxFluentBindingDescriptionSet<FittingRatingChoicesFragment<FittingRatingSatisfactionViewModel>, FittingRatingSatisfactionViewModel> set, View view)
        {
            // Only this page binds the disclaimer; on the compare page it stays unbound.
            set.Bind(view.FindViewById(Resource.Id.text_disclaimer)).To(vm => vm.SatisfiedText);
        }
    }

    [MvxFragment(typeof(FittingRatingParentViewModel), Resource.Id.mainFrame)]
    [Register("gandalf.droid.areas.personal.fittingrating.FittingRatingCompareFragment")]
    public class FittingRatingCompareFragment : FittingRatingChoicesFragment<FittingRatingCompareViewModel>
    {
        /// <summary>
        /// By the same index order, Worse, Same and Better go to the sad, neutral and happy
        /// includes.
        /// </summary>
        protected override string[] Choices => new[] { "WorseChoice", "SameChoice", "BetterChoice" };

        protected override string Question => "QuestionText";
    }

    [MvxFragment(typeof(FittingRatingParentViewModel), Resource.Id.mainFrame)]
    [Register("gandalf.droid.areas.personal.fittingrating.FittingRatingUploadingFragment")]
    public class FittingRatingUploadingFragment : BaseFragment<FittingRatingUploadingViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.fragment_fitting_rating_upload;
    }

    [MvxFragment(typeof(FittingRatingParentViewModel), Resource.Id.mainFrame)]
    [Register("gandalf.droid.areas.personal.fittingrating.FittingRatingThankYouFragment")]
    public class FittingRatingThankYouFragment : BaseFragment<FittingRatingThankYouViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.fragment_fitting_rating_success;
    }

    [MvxFragment(typeof(FittingRatingParentViewModel), Resource.Id.mainFrame)]
    [Register("gandalf.droid.areas.personal.fittingrating.FittingRatingErrorUploadFragment")]
    public class FittingRatingErrorUploadFragment : BaseFragment<FittingRatingErrorUploadViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.fragment_fitting_rating_error;
    }
}
