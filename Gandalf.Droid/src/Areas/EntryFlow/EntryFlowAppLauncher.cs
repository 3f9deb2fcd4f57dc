/*
 * Sends the user to a companion app whose package name comes from the home_package_key string
 * resource. CanOpenApp checks whether that package is installed. OpenApp and DownloadApp both go
 * through DirectToGooglePlayDialog, which launches the app if it is present and otherwise opens
 * its Google Play listing. That method then ends the current process.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Gandalf.ViewModels.EntryFlow;

namespace Gandalf.Droid.Areas.EntryFlow
{
    public class EntryFlowAppLauncher : IEntryFlowInterface
    {
        private readonly Context _context;

        public EntryFlowAppLauncher(Context context)
        {
            _context = context;
        }

        public bool CanOpenApp()
        {
            return IsRedirectAppInstalled(ApplicationId);
        }

        public void DownloadApp()
        {
            DirectToGooglePlayDialog(ApplicationId);
        }

        public void OpenApp()
        {
            DirectToGooglePlayDialog(ApplicationId);
        }

        /// <summary>
        /// GetPackageInfo succeeds only when the package is installed; it throws
        /// NameNotFoundException otherwise, and any other exception is not caught here.
        /// </summary>
        private bool IsRedirectAppInstalled(string packageName)
        {
            var isInstalled = false;

            try
            {
                _context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                isInstalled = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                isInstalled = false;
            }

            return isInstalled;
        }

        /// <summary>
        /// Both branches fall through to KillProcess, so calling this always ends the current
        /// process after the new activity has been requested.
        /// </summary>
        private void DirectToGooglePlayDialog(string packageName)
        {
            if (IsRedirectAppInstalled(packageName))
            {
                var intent = _context.PackageManager.GetLaunchIntentForPackage(packageName);
                // Adds the launcher category to the launch intent returned for the installed
                // package.
                intent.AddCategory(Intent.CategoryLauncher);
                _context.StartActivity(intent);
            }
            else
            {
                // The market scheme is handled by the Play Store app; if nothing can handle it,
                // StartActivity throws ActivityNotFoundException and the https-less web listing
                // URL is opened instead.
                try
                {
                    var uri = Android.Net.Uri.Parse("market://details?id=" + packageName);
                    var goToMarket = new Intent(Intent.ActionView, uri);
                    goToMarket.SetFlags(ActivityFlags.NewTask);
                    _context.StartActivity(goToMarket);
                }
                catch (ActivityNotFoundException)
                {
                    var store = Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName);
                    var goToStore = new Intent(Intent.ActionView, store);
                    goToStore.SetFlags(ActivityFlags.NewTask);
                    // The fallback starts the activity from the application context rather than
                    // from _context; the NewTask flag lets it start outside an activity stack.
                    Android.App.Application.Context.StartActivity(goToStore);
                }
            }

            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        private string ApplicationId 
        {
            get
            {
                // Read on every access, so each call resolves the package name from resources
                // again.
                return _context.Resources.GetString(Resource.String.home_package_key);
            }
        }
    }
}
