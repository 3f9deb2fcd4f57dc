/*
 * Shows a ConsentDeclarationViewModel page in the page container of the ConsentLaunchViewModel
 * host. It maps divider elements and HTML message elements to the views that render them.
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
    [Register("gandalf.droid.areas.consent.fragments.ConsentDeclarationFragment")]
    public class ConsentDeclarationFragment : BaseConsentFragment<ConsentDeclarationViewModel>
    {
        /// <summary>
        /// Plain MessagePageElementViewModel elements have no entry here, unlike in the step
        /// fragment. A declaration page is therefore described only with dividers and HTML
        /// messages.
        /// </summary>
        protected override Dictionary<Type, Type> GetViewModelToViewMapper()
        {
            return new Dictionary<Type, Type> {
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) }
            };
        }
    }
}
