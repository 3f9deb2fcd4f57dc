/*
 * Keeps app-wide static demo-mode flags in step with the hearing model and user settings, and
 * raises static events when they are set. The static constructor resolves its dependencies and
 * waits synchronously for the persistence manager. It then subscribes to DemoMode and
 * configuration changes and calls Refresh once. Refresh reloads the forced-hide setting, copies
 * DemoMode into IsInDemoMode, and shows the indicator only in demo mode. A forced hide stored in
 * user settings wins over the computed value.
 */
using Common;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Model;
using Model.Configuration;
using Persistence;
using MvvmCross;
using MvvmCross.Platform;

namespace Gandalf.Classes
{
    public static class DemoModeHelper
    {
        const string SettingKeyDemoIndicator = "settings.hide.demo.label";

        static IHearingModel hearingModel;
        static IPersistenceManager persistenceManager;

        public static event EventHandler IsInDemoModeChanged;
        public static event EventHandler HideDemoModeIndicatorChanged;
        static void OnIsInDemoModeChanged()
        {
            IsInDemoModeChanged.Raise(typeof(DemoModeHelper));
        }

        static void OnHideDemoModeIndicatorChanged()
        {
            HideDemoModeIndicatorChanged.Raise(typeof(DemoModeHelper));
        }

        static bool isInDemoMode = false;
        public static bool IsInDemoMode
        {
            get { return isInDemoMode; }
            // Every assignment raises IsInDemoModeChanged, even when the value is unchanged, so
            // each Refresh raises it once.
            private set
            {
                isInDemoMode = value;
                OnIsInDemoModeChanged();
            }
        }

        static bool hideDemoModeIndicator = false;
        static bool forceHideDemoModeIndicator = false;
        public static bool HideDemoModeIndicator
        {
            // For example, in demo mode with forced hide false, Refresh sets hideDemoModeIndicator
            // to false and the indicator shows. With forced hide true, it stays hidden regardless.
            get { return forceHideDemoModeIndicator || hideDemoModeIndicator; }
            set
            {
                hideDemoModeIndicator = value;
                OnHideDemoModeIndicatorChanged();
            }
        }

        public static bool ForceHideDemoIndicator
        {
            get { return forceHideDemoModeIndicator;  }
            set
            {
                // The value is stored before the field is set because Refresh reloads the forced
                // hide from settings, so an unsaved value would be lost on the next Refresh.
                persistenceManager.SetUserSetting(SettingKeyDemoIndicator, value);
                forceHideDemoModeIndicator = value;
                OnHideDemoModeIndicatorChanged();
            }
        }

        internal static string CloudURL;


        static DemoModeHelper()
        {
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            hearingModel.PropertyChanged += Hm_PropertyChanged;

            Task<IPersistenceManager> pmTask = global::Common.Singleton.Get<IPersistenceManager>();
            pmTask.Wait();
            persistenceManager = pmTask.Result;

            ConfigurationManager configurationManager = Mvx.GetSingleton<ConfigurationManager>();
            CloudURL = configurationManager.Configuration.CloudUrl;

            configurationManager.ConfigurationChanged += ConfigurationChangedHandler;

            Refresh();
        }

        /// <summary>
        /// If the hearing model raises PropertyChanged for DemoMode, Refresh also runs from
        /// Hm_PropertyChanged, and the events fire once per run.
        /// </summary>
        public static void SetDemoMode(bool value)
        {
            hearingModel.DemoMode = value;
            Refresh();
        }

        static void Hm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IHearingModel.DemoMode))
                Refresh();
        }

        static void ConfigurationChangedHandler(object sender, EventArgs e)
        {
            var manager = (sender as ConfigurationManager);
            CloudURL = manager.Configuration.CloudUrl;
            // Raised without any flag change, so listeners re-read the indicator state when the
            // configuration and CloudURL change.
            OnHideDemoModeIndicatorChanged();

            // AdlSendInterval is treated as a number of minutes.
            Mvx.GetSingleton<ADLManager>().SetAdlInterval(TimeSpan.FromMinutes(manager.Configuration.AdlSendInterval));
        }

        public static void Refresh()
        {
            forceHideDemoModeIndicator = persistenceManager.GetUserSettingAsBool(SettingKeyDemoIndicator);
            IsInDemoMode = hearingModel.DemoMode;
            // The indicator is hidden exactly when not in demo mode, unless the forced hide
            // overrides it through the getter.
            HideDemoModeIndicator = !IsInDemoMode;
        }
    }
}
