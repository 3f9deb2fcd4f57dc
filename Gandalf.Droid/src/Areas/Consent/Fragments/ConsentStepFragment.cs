/*
 * Shows a ConsentStepViewModel page in the page container of the ConsentLaunchViewModel host. It
 * maps divider, plain message and HTML message elements to their views, using the shared consent
 * fragment behaviour for layout, size events and loading.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Gandalf.Consent.ViewModels;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Consent.Fragments
{
    [MvxFragment(typeof(ConsentLaunchViewModel), Resource.Id.page_container, true)]
    [Register("gandalf.droid.areas.consent.fragments.ConsentStepFragment")]
    public class ConsentStepFragment : BaseConsentFragment<ConsentStepViewModel>
    {
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            // This mapping differs from the declaration fragment only by the plain
            // MessagePageElementViewModel entry.
            return new Dictionary<Type, Type> {
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(MessagePageElementViewModel), typeof(MessageControl) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) }
            };
        }
    }
}
