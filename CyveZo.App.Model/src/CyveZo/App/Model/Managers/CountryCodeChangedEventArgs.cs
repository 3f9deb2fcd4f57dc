using System;

namespace Model.Managers
{
    /// <summary>
    /// Provides data for the CountryCodeChanged event  that is raised by the ILocationService.
    /// </summary>
    public class CountryCodeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the updated CountryCode.
        /// </summary>
        public string CountryCode { get; }

        /// <summary>
        /// Initializes a new instance of type <see cref="CountryCodeChangedEventArgs"/>.
        /// </summary>
        public CountryCodeChangedEventArgs(string countryCode)
        {
            // The value is stored as given, with no check for null or format.
            this.CountryCode = countryCode;
        }
    }
}
