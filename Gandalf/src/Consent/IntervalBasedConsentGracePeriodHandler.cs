using System;

namespace Gandalf.Consent
{
    /// <summary>
    /// Handles grace period interval-based checks to present the user with a prompt when the grace period has ended.
    /// The grace period is calculated by the interval between some start date and today.
    /// </summary>
    public class IntervalBasedConsentGracePeriodHandler : IConsentGracePeriodHandler
    {
        #region private properties

        TimeSpan interval = TimeSpan.FromDays(14);
        /// <summary>
        /// Defaults to the construction time, so the window runs for 14 days from creation unless
        /// UtcStartTime is set.
        /// </summary>
        DateTime utcStartTime = DateTime.UtcNow;
        #endregion

        #region Interface implementation

        /// <summary>
        /// Determines whether this grace period handler has expired.
        /// </summary>
		/// <param name="currentUtcTime">The current time. It is expected that this is in UTC format.</param>
		/// <returns>true if the grace period has expired; otherwise false.</returns>
		public bool HasExpired(DateTime currentUtcTime)
        {
            // This returns true while currentUtcTime is still before start plus interval. For
            // example, a start of day 0 with 14 days gives true on day 10 and false on day 14 or
            // later.
            return UtcStartTime + interval > currentUtcTime;
        }

        /// <summary>
        /// The type of presentation of the request after this threshold fires.
        /// </summary>
        public ConsentPresentationType PresentationType { get; } = ConsentPresentationType.ViewModel;

        /// <summary>
        /// Gets or sets the interval where this handler will NOT fire.
        /// </summary>
        /// <value>The interval.</value>
        public TimeSpan Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }

        /// <summary>
        /// Gets or sets the start date. Interval threshold is expected to fire today while the interval is within the interval.
        /// </summary>
		/// <value>The start date in UTC format.</value>
		public DateTime UtcStartTime
        {
			get
			{
				return utcStartTime;
			}
            set
            {
				utcStartTime = value;
            }
        }

        #endregion
    }
}
