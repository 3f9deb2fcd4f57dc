/*
 * Shows a favorite's details as expandable sections, with a header, an optional footer and a page
 * background color bound to the view model. The second section is treated as the location section:
 * while it is disabled, clicking its header asks for fine location permission with request code 1.
 * When that request returns with every permission granted, the section is enabled and expanded
 * through its header view model's toggle command.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Platform.PlayService;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.TalriVia.ExpandCollapse;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding.BindingContext;
using Plugin.Permissions;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    public class FavoriteDetailsActivity : GNBaseActivity<FavoritesDetailsViewModel>
    {
        private RelativeLayout layout;
        private HeaderControl header;
        private FooterControl footer;
        /// <summary>
        /// Second child of the expandable container; its Enabled flag decides whether a header
        /// click asks for permission.
        /// </summary>
        private SectionView _locationSection;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_favorite_details);

            layout = FindViewById<RelativeLayout>(Resource.Id.favorite_detail_activity_content);
            header = FindViewById<HeaderControl>(Resource.Id.common_screen_header);
            footer = FindViewById<FooterControl>(Resource.Id.general_layout_footer);
            var expandableLayout = FindViewById<ExpandCollapseContainer>(Resource.Id.favorite_detail_expand_collapse_layout);
            expandableLayout.ItemTemplateId = Resource.Layout.favorite_collapsible_detail_section;
            var set = this.CreateBindingSet<FavoriteDetailsActivity, FavoritesDetailsViewModel>();
            set.Bind(layout).For("BackgroundColor").To(vm => vm.PageBackgroundColor).WithConversion(Converters.ColorType.DroidColorFromColor.ToString());
            set.Bind(header).To(ViewModel => ViewModel.Header);

            set.Bind(expandableLayout).For(v => v.ItemsSource).To(vm => vm.Sections);

            // The footer is checked once, at creation: when the view model has none, no binding is
            // made and the footer is hidden.
            if (ViewModel.Footer != null)
                set.Bind(footer).To(vm => vm.Footer);
            else
                footer.Visibility = ViewStates.Gone;

            // Applying the bindings fills the container from Sections, so this must come before
            // reading its child at index 1.
            set.Apply();

            _locationSection = (SectionView)expandableLayout.GetChildAt(1);

            _locationSection.SetHeaderClickEventHandler(OnLocationHeaderClick);

            PlayServiceHelper.IsPlayServicesAvailable(this, true);
        }

        protected override void OnPause()
        {
            // Sets the slide animation used while this activity leaves the screen.
            OverridePendingTransition(Resource.Animation.slide_from_left, Resource.Animation.slide_to_right);
            base.OnPause();
        }

        public override void OnRequestPermissionsResult(Int32 requestCode, String[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The result goes to the permissions plugin first, so it still sees requests this
            // activity ignores.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only request code 1 matters, and only if every permission was granted; an empty
            // result, such as a cancelled dialog, returns here.
            if (requestCode != 1 || grantResults.Length == 0 || grantResults.Any(result => result != Permission.Granted))
            {
                return;
            }
            if (_locationSection != null)
            {
                _locationSection.Enabled = true;
                // Index 1 in Sections matches child 1 of the container, so this expands the
                // section just enabled.
                ViewModel.Sections[1].SectionHeaderViewModel.ToggleExpandCommand.Execute(ViewModel.Sections[1].SectionHeaderViewModel);
            }
        }

        private void OnLocationHeaderClick(object sender, EventArgs args)
        {
            // A null section gives null, not false, so no request is made; enabled sections ask
            // for nothing here.
            if (_locationSection?.Enabled == false)
            {
                ActivityCompat.RequestPermissions(this,
                    new string[] { Android.Manifest.Permission.AccessFineLocation }, 1);
            }
        }
    }
}
