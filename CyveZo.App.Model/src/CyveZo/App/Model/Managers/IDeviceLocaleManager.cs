/*
 * Exposes country codes from the phone, the user and the cloud, of which the user and cloud codes
 * can be set. It also provides a read-only CountryCode, a change event and a country list.
 */
using System;
using System.Collections.Generic;
using Model.DataTypes;

#pragma warning disable CS1591

namespace Model.Managers
{
    public interface IDeviceLocaleManager
    {
        event EventHandler<CountryCodeChangedEventArgs> CountryCodeChanged;

        string CountryCode { get; }

        string CountryCodePhone { get; }

        string CountryCodeUser { get; set; }

        string CountryCodeCloud { get; set; }

        IEnumerable<CountryInfo> GetCountryList();
    }
}
