/*
 * Resolves the app's country code from three sources in priority order: a cloud code, a
 * user-chosen code, and the phone's country (SIM first, else the current region). The user and
 * cloud codes are cached from persisted settings at construction. They are kept in step through
 * the setting-change event, which Dispose unsubscribes. CountryCodeChanged carries the resolved
 * code after a cloud or persisted change. Subclasses supply the SIM country.
 */
using Common.Logging;
using Model.DataTypes;
using Model.Extensions;
using Persistence;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Model.Managers.DeviceLocaleManager
{
    public abstract class DeviceLocaleManager : IDeviceLocaleManager
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<DeviceLocaleManager>();

        private readonly IPersistenceManager _persistenceManager;

        private string _countryCodeUser;
        private string _countryCodeCloud;

        public DeviceLocaleManager(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));

            _persistenceManager.OnUserSettingChanged += OnUserSettingChanged;

            _countryCodeUser = _persistenceManager.GetUserSettingAsString("settings.countrycode.user", string.Empty);
            _countryCodeCloud = _persistenceManager.GetUserSettingAsString("settings.countrycode.cloud", string.Empty);
        }

        public void Dispose()
        {
            _persistenceManager.OnUserSettingChanged -= OnUserSettingChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<CountryCodeChangedEventArgs> CountryCodeChanged;

        /// <summary>
        /// Empty or null values fall through. Cloud "" with user "DE" gives "DE"; both empty with
        /// SIM "fr" gives "FR".
        /// </summary>
        public string CountryCode => string.IsNullOrEmpty(CountryCodeCloud)
            ? string.IsNullOrEmpty(CountryCodeUser) ? CountryCodePhone : CountryCodeUser
            : CountryCodeCloud;

        public string CountryCodePhone => GetISOCountryCode();

        public string CountryCodeUser
        {
            get => _countryCodeUser;
            // Null is stored as empty; persisting happens through the SetProperty callback.
            set => this.SetProperty(ref _countryCodeUser, value ?? (value = string.Empty),
                executeMethod: v => _persistenceManager.SetUserSetting("settings.countrycode.user", _countryCodeUser));
        }

        public string CountryCodeCloud
        {
            // A non-blank user-id setting under this key forces "CN", whatever cloud code is
            // stored.
            get => !string.IsNullOrWhiteSpace(_persistenceManager.GetUserSettingAsString("settings.baidu.userId")) ? "CN" : _countryCodeCloud;
            set
            {
                // Persists and raises CountryCodeChanged only when SetProperty reports a changed
                // value.
                if (this.SetProperty(ref _countryCodeCloud, value ?? (value = string.Empty)))
                {
                    _persistenceManager.SetUserSetting("settings.countrycode.cloud", _countryCodeCloud);
                    CountryCodeChanged?.Invoke(this, new CountryCodeChangedEventArgs(CountryCode));
                }
            }
        }

        public virtual IEnumerable<CountryInfo> GetCountryList()
        {
            // One RegionInfo is built per specific culture. Several cultures share a region, so
            // Distinct removes repeats by RegionInfo equality.
            var regionList = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.Name));

            var distinctRegionList = regionList.Distinct();

            return distinctRegionList.Select(r => new CountryInfo { Name = r.EnglishName, NativeName = r.NativeName, CountryCode = r.TwoLetterISORegionName });
        }

        private void OnUserSettingChanged(object sender, UserSettingsChangedEventArgs e)
        {
            switch (e.PreferenceName)
            {
                case "settings.countrycode.user":
                    // Non-string values leave the cache unchanged and raise nothing.
                    if (e.Value is string countryCodeUser)
                    {
                        Logger.Info("Changing user country code from {0} to {1}", _countryCodeUser, countryCodeUser);

                        _countryCodeUser = countryCodeUser;
                        // Raises the resolved code, so with a cloud code present a user change
                        // still reports the cloud code.
                        CountryCodeChanged?.Invoke(this, new CountryCodeChangedEventArgs(CountryCode));
                    }
                    break;

                case "settings.countrycode.cloud":
                    if (e.Value is string countryCodeCloud)
                    {
                        Logger.Info("Changing cloud country code from {0} to {1}", _countryCodeCloud, countryCodeCloud);

                        _countryCodeCloud = countryCodeCloud;
                        CountryCodeChanged?.Invoke(this, new CountryCodeChangedEventArgs(CountryCode));
                    }
                    break;
            }
        }

        /// <summary>
        /// Overridable fallback used when the SIM gives no country.
        /// </summary>
        protected virtual string GetDeviceCountry()
        {
            Logger.Trace("GetDeviceCountry GetDeviceCountry country code: {0}", RegionInfo.CurrentRegion.TwoLetterISORegionName);

            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        protected virtual string GetISOCountryCode()
        {
            var sim = GetSIMCountry();
            Logger.Trace("GetISOCountryCode SIM country code: {0}", sim);
            if (string.IsNullOrEmpty(sim))
            {
                sim = GetDeviceCountry();
            }
            // Upper-cases the result; returns null only when both the SIM and region lookups
            // return null.
            return sim?.ToUpper();
        }

        protected abstract string GetSIMCountry();
    }
}
