/*
 * Stores in user settings whether each side's hearing aid supports streaming and whether the aids
 * are bonded as Asha. It also combines the two side flags for a hearing system configuration. The
 * setter and getter for a side use the same left or right key, so a value written for a side is
 * read back for that side. Clearing removes all three keys together.
 */
using System;

namespace Gandalf.Managers.DirectStreamingManager
{
    public static class DirectStreamingPersistenceExtension
    {
        const string HearingAidSupportsStreamingLeftKey = "settings.directStreaming.HiSupportsStreamingLeft";
        const string HearingAidSupportsStreamingRightKey = "settings.directStreaming.HiSupportsStreamingRight";
        const string HearingAidsBondedAsAshaKey = "settings.directStreaming.HearingAidsBondedAsAsha";

        public static void SetHearingAidStreamingSupported(this Persistence.IPersistenceManager persistenceManager, Model.HearingInstrumentSide side, bool streamingSupported)
        {
            // Any side other than Left writes the right key, not only Right itself.
            persistenceManager.SetUserSetting(
                side == Model.HearingInstrumentSide.Left
                    ? HearingAidSupportsStreamingLeftKey
                    : HearingAidSupportsStreamingRightKey, streamingSupported);
        }

        public static bool GetHearingAidStreamingSupported(this Persistence.IPersistenceManager persistenceManager, Model.HearingInstrumentSide side)
        {
            // An unset key reads as false.
            return persistenceManager.GetUserSettingAsBool(
                side == Model.HearingInstrumentSide.Left
                    ? HearingAidSupportsStreamingLeftKey
                    : HearingAidSupportsStreamingRightKey, false);
        }

        public static bool IsHearingSystemSupportingStreaming(this Persistence.IPersistenceManager persistenceManager, Model.HearingSystemConfiguration configuration)
        {
            bool isSupported = false;
            bool supportsStreamingLeft = persistenceManager.GetUserSettingAsBool(HearingAidSupportsStreamingLeftKey);
            bool supportsStreamingRight = persistenceManager.GetUserSettingAsBool(HearingAidSupportsStreamingRightKey);

            // Example: Binaural with left true and right false gives false, while OneHiLeft with
            // the same values gives true.
            switch (configuration)
            {
                // The enum's zero value lands here and reports false. It can't be one of the three
                // named cases, because duplicate case labels would not compile. Any other value
                // throws.
                case default(Model.HearingSystemConfiguration):
                    break;
                case Model.HearingSystemConfiguration.OneHiLeft:
                    isSupported = supportsStreamingLeft;
                    break;
                case Model.HearingSystemConfiguration.OneHiRight:
                    isSupported = supportsStreamingRight;
                    break;
                case Model.HearingSystemConfiguration.Binaural:
                    isSupported = supportsStreamingLeft && supportsStreamingRight;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configuration), configuration, null);
            }

            return isSupported;
        }

        /// <summary>
        /// Because the Asha key is removed as well, GetHearingAidsBondedAsAsha returns false until
        /// it is set again.
        /// </summary>
        public static void ClearHearingAidStreamingSupportedValues(this Persistence.IPersistenceManager persistenceManager)
        {
            persistenceManager.DeleteUserSetting(HearingAidSupportsStreamingLeftKey);
            persistenceManager.DeleteUserSetting(HearingAidSupportsStreamingRightKey);
            persistenceManager.DeleteUserSetting(HearingAidsBondedAsAshaKey);
        }

        public static void SetHearingAidsBondedAsAsha(this Persistence.IPersistenceManager persistenceManager, bool bondedAsAsha)
        {
            persistenceManager.SetUserSetting(HearingAidsBondedAsAshaKey, bondedAsAsha);
        }

        public static bool GetHearingAidsBondedAsAsha(this Persistence.IPersistenceManager persistenceManager)
        {
            return persistenceManager.GetUserSettingAsBool(HearingAidsBondedAsAshaKey, false);
        }
    }
}
