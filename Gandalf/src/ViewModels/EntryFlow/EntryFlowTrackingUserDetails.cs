/*
 * Backs the user-details screen of the entry flow, which binds name, email and phone fields and an
 * opt-in flag. Init adds the Continue button and sets up the footer. It then loads the stored
 * nudging status into ABTesting and sets the entry-flow user-tracking setting to true. When the
 * state machine delivers Next, the opt-in flag is written to the nudging settings and the settings
 * are flushed. The entered names, email and phone number stay only in these properties; nothing in
 * this class stores them.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Common;
using Persistence;
using System;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowTrackingUserDetails : EntryFlowViewModel
    {
        private bool abtesting = false;

        private IPersistenceManager persistenceManager;

        private string firstName = "";
        private string lastName = "";
        private string phoneNumber = "";
        private string email = "";

        #region Init methods
        /// <summary>
        /// async void: the Continue button and the footer exist as soon as Init returns. ABTesting
        /// and the tracking setting are written only after the persistence manager resolves.
        /// </summary>
        public async void Init()
        {
            ValidateContinue();
            SetupHeaderAndFooter();

            persistenceManager = await Singleton.Get<IPersistenceManager>();

            bool nudgingStatus = persistenceManager.GetUserSettingAsBool("settings.nudging.status");
            ABTesting = nudgingStatus;
            persistenceManager.SetUserSetting("settings.entry.flow.usertracking", true);
        }
        #endregion Init methods

        #region Element Management methods
        /// <summary>
        /// Adds Continue only when no buttons exist yet, so the repeated calls from the field
        /// setters never add a second one.
        /// </summary>
        private void ValidateContinue()
        {
           // always allow continue
            if (Buttons.Count == 0) 
            {
                Buttons.Add(CreateContinueButton(Alignment.Right));
            }
        }
        #endregion

        #region Models
        public string FirstName
        {
            get => firstName;
            set
            {
                if (SetProperty(ref firstName, value))
                {
                    ValidateContinue();
                }
            }
        }
        public string LastName
        {
            get => lastName;
            set
            {
                if (SetProperty(ref lastName, value))
                {
                    ValidateContinue();
                }
            }
        }

        public string Email
        {
            get => email;
            set
            {
                if (SetProperty(ref email, value))
                {
                    ValidateContinue();
                }
            }

        }

        /// <summary>
        /// Unlike the other text fields, changing the phone number does not call ValidateContinue.
        /// </summary>
        public string PhoneNumber
        {
            get => phoneNumber;
            set => SetProperty(ref phoneNumber, value);
        }

        /// <summary>
        /// Bound opt-in flag. Its value when Next arrives decides which nudging settings are
        /// written.
        /// </summary>
        public bool ABTesting
        {
            get => abtesting;
            set => SetProperty(ref abtesting, value);
        }
        #endregion


        #region entry flow method

        // WARNING: This method is called by entry flow, when
        // flow viewmodel moving to another view.
        internal override async void OnEvent(FlowEventEnum evt)
        {
            base.OnEvent(evt);
            var multipartEvent = evt as EntryFlowEventEnum;
            // Only EntryFlowEventEnum.Next persists anything; every other event reaches only the
            // base handler.
            if (multipartEvent != null && multipartEvent == EntryFlowEventEnum.Next)
            {
                // Captured before the await, so a toggle while the manager resolves does not
                // change what is stored. Opt-in writes level 2, status true and a UTC time stamp
                // in invariant culture. Opt-out writes level -1 and status false, and leaves any
                // stored time stamp as it is.
                bool optIn = abtesting;
                if (persistenceManager == null)
                {
                    persistenceManager = await Singleton.Get<IPersistenceManager>();
                }
                if(optIn)
                {
                    persistenceManager.SetUserSetting("settings.nudging.level", 2);
                    persistenceManager.SetUserSetting("settings.nudging.status", true);
                    persistenceManager.SetUserSetting("settings.nudging.time.stamp", DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    persistenceManager.SetUserSetting("settings.nudging.level", -1);
                    persistenceManager.SetUserSetting("settings.nudging.status", false);
                }

                // persistenceManager is resolved above if Next arrives before Init has resolved it.
                persistenceManager.FlushUserSettings();

            }
        }
        #endregion

        #region Setups
        /// <summary>
        /// Hides the wizard step indicator and hands Buttons to the footer as its ButtonList. The
        /// base setup runs last, after the header title and footer are set.
        /// </summary>
        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("EntryflowWelcome");
            WizardStatus.ShowView = false;
            Footer = new FooterViewModel
            {
                FillColor = SharedThemeManager.LightTheme.PageStyle.FillColor,
                BorderColor = SharedThemeManager.LightTheme.PageStyle.BorderColor,
                ButtonList = Buttons
            };
            base.SetupHeaderAndFooter();
        }
        #endregion
    }
}
