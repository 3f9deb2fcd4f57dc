using System;

namespace Gandalf.Consent
{
    /// <summary>
    /// Handles grace period count-based checks to present the user with a prompt when the grace period has ended.
    /// </summary>
    public class CountBasedConsentGracePeriodHandler : IConsentGracePeriodHandler
    {
        #region Private data

        private int CurrentCount { get; set; }

        #endregion

        #region Interface implementation

        /// <summary>
        /// Determines if this grace period has expired, given the current time.
        /// </summary>
		/// <param name="currentTime">The current time. It is expected that this is in UTC format.</param>
		public bool HasExpired(DateTime currentTime)
        {
            // The count rises at most once per distinct, later timestamp. Repeat or earlier times
            // do not advance it.
            if (currentTime > LastCheckUtcDate)
            {
                LastCheckUtcDate = currentTime;
                CurrentCount++;
            }
            // With the default of 2, the second call with a newer time reports expired, and it
            // stays expired from then on.
            return CurrentCount >= NumberOfChecks;
        }

        /// <summary>
        /// The type of presentation of the request after this threshold fires.
        /// </summary>
        public ConsentPresentationType PresentationType { get; } = ConsentPresentationType.Dialog;

        #endregion

        #region Private Properties

        int numberOfChecks = 2;
        /// <summary>
        /// The number of checks needed to expire the request.
        /// </summary>
        public int NumberOfChecks
        {
            get
            {
                return numberOfChecks;
            }
            set
            {
                numberOfChecks = value;
            }
        }

        /// <summary>
        /// Starts at construction time, so a currentTime equal to or before construction does not
        /// count.
        /// </summary>
        DateTime LastCheckUtcDate = DateTime.UtcNow;

        #endregion
    }
}
