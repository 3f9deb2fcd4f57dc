/*
 * OpenEnum is a base for enum-like classes whose instances pair a raw value of any type with a
 * display string, and ToString returns that string. ModelKey uses it for string keys: each public
 * static field holds a short raw key and uses its own field name as display text. MapName and
 * MapRaw find a key by reflection over those fields, by field name or by raw key, and return null
 * when nothing matches. A new key only needs a new public static field to be reachable by both
 * lookups.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Gandalf.Wearables {
    public class OpenEnum<T>
    {
        /// <summary>
        /// The protected setters let subclasses change values after construction, while outside
        /// code can only read them.
        /// </summary>
        public T RawValue { get; protected set; }
        public string DisplayValue { get; protected set; }

        /// <summary>
        /// Values aren't checked for null or duplicates. If two static fields shared a raw value,
        /// the lookups would return whichever field reflection yields first.
        /// </summary>
        protected OpenEnum(T rawValue, string displayValue)
        {
            RawValue = rawValue;
            DisplayValue = displayValue;
        }

        /// <summary>
        /// For example, ModelKey.Bass prints "Bass", not its raw key "b", so logs show names rather
        /// than wire keys.
        /// </summary>
        public override string ToString() {
            return DisplayValue;
        }
    }
   
    /// <summary>
    /// Raw values are strings, so lookups compare text. DisplayValue always equals the field name
    /// because every field is built with nameof.
    /// </summary>
    public class ModelKey : OpenEnum<string>
    {
        public static readonly ModelKey MessageTypeKey = new ModelKey("type", nameof(MessageTypeKey));
        public static readonly ModelKey MessageTimeStampKey = new ModelKey("time", nameof(MessageTimeStampKey));
        public static readonly ModelKey MessageContentKey = new ModelKey("content", nameof(MessageContentKey));

        /// <summary>
        /// Inside ModelKey the bare name ActionCode refers to this field, not to the ActionCode
        /// class, and the same holds for ProgramType below. nameof still yields the plain name
        /// either way.
        /// </summary>
        public static readonly ModelKey ActionCode = new ModelKey("a", nameof(ActionCode));
        public static readonly ModelKey HearingSystemConfiguration = new ModelKey("hsc", nameof(HearingSystemConfiguration));
        public static readonly ModelKey ProductInfoPlatformLeft = new ModelKey("pipl", nameof(ProductInfoPlatformLeft));
        public static readonly ModelKey ProductInfoPlatformRight = new ModelKey("pipr", nameof(ProductInfoPlatformRight));
        /// <summary>
        /// Numbered and left/right variants are separate keys with their own raw strings, not an
        /// index applied to one key.
        /// </summary>
        public static readonly ModelKey SelectedProgramIndex0 = new ModelKey("spi0", nameof(SelectedProgramIndex0));
        public static readonly ModelKey SelectedProgramIndex1 = new ModelKey("spi1", nameof(SelectedProgramIndex1));
        public static readonly ModelKey MicrophoneAttenuation = new ModelKey("ma", nameof(MicrophoneAttenuation));
        public static readonly ModelKey MicrophoneAttenuationMuted = new ModelKey("mam", nameof(MicrophoneAttenuationMuted));
        public static readonly ModelKey StreamerAttenuation = new ModelKey("sa", nameof(StreamerAttenuation));
        public static readonly ModelKey StreamerAttenuationMuted = new ModelKey("sam", nameof(StreamerAttenuationMuted));
        public static readonly ModelKey StreamerConnected = new ModelKey("sc", nameof(StreamerConnected));
        public static readonly ModelKey Bass = new ModelKey("b", nameof(Bass));
        public static readonly ModelKey Treble = new ModelKey("t", nameof(Treble));
        public static readonly ModelKey SpeechFocus = new ModelKey("sf", nameof(SpeechFocus));
        public static readonly ModelKey NoiseReduction = new ModelKey("nr", nameof(NoiseReduction));
        public static readonly ModelKey WindFilter = new ModelKey("wf", nameof(WindFilter));
        public static readonly ModelKey Connecting = new ModelKey("c", nameof(Connecting));
        public static readonly ModelKey EntryFlowCompleted = new ModelKey("efc", nameof(EntryFlowCompleted));
        public static readonly ModelKey InError = new ModelKey("ie", nameof(InError));
        public static readonly ModelKey SettingsCrownUsed = new ModelKey("scu", nameof(SettingsCrownUsed));
        public static readonly ModelKey SettingsCrownHapticFeedback = new ModelKey("schf", nameof(SettingsCrownHapticFeedback));
        public static readonly ModelKey SettingsShowSoundEnhancer = new ModelKey("ssse", nameof(SettingsShowSoundEnhancer));
        public static readonly ModelKey BatteryLow = new ModelKey("bl", nameof(BatteryLow));
        public static readonly ModelKey BatteryLevelLeft = new ModelKey("bll", nameof(BatteryLevelLeft));
        public static readonly ModelKey BatteryLevelRight = new ModelKey("blr", nameof(BatteryLevelRight));
        public static readonly ModelKey BatteryChargerStateLeft = new ModelKey("bcsl", nameof(BatteryChargerStateLeft));
        public static readonly ModelKey BatteryChargerStateRight = new ModelKey("bcsr", nameof(BatteryChargerStateRight));
        public static readonly ModelKey BatteryChargingSupportedLeft = new ModelKey("bcsul", nameof(BatteryChargingSupportedLeft));
        public static readonly ModelKey BatteryChargingSupportedRight = new ModelKey("bcsur", nameof(BatteryChargingSupportedRight));
        public static readonly ModelKey DemoMode = new ModelKey("dm", nameof(DemoMode));
        public static readonly ModelKey Programs = new ModelKey("p", nameof(Programs));
        /// <summary>
        /// Inside this class the bare name refers to this field, which hides the ProgramType class.
        /// Code here that needs the class must qualify it with its namespace.
        /// </summary>
        public static readonly ModelKey ProgramType = new ModelKey("pty", nameof(ProgramType));
        public static readonly ModelKey ProgramName = new ModelKey("pn", nameof(ProgramName));
        public static readonly ModelKey ProgramEnvironment = new ModelKey("pe", nameof(ProgramEnvironment));
        public static readonly ModelKey ProgramIndex = new ModelKey("pi", nameof(ProgramIndex));
        public static readonly ModelKey ProgramHasStreamer = new ModelKey("phs", nameof(ProgramHasStreamer));
        public static readonly ModelKey ProgramHasTsg = new ModelKey("pht", nameof(ProgramHasTsg));
        public static readonly ModelKey ProgramSmartAdjustmentSelection = new ModelKey("psmas", nameof(ProgramSmartAdjustmentSelection));
        public static readonly ModelKey AdvancedFeatures = new ModelKey("af", nameof(AdvancedFeatures));
        public static readonly ModelKey AdvancedFeatureType = new ModelKey("aft", nameof(AdvancedFeatureType));
        public static readonly ModelKey AdvancedFeatureValue = new ModelKey("afv", nameof(AdvancedFeatureValue));
        public static readonly ModelKey AdvancedFeatureSpan = new ModelKey("afs", nameof(AdvancedFeatureSpan));
        public static readonly ModelKey AdvancedFeaturePerEnvironment = new ModelKey("afpe", nameof(AdvancedFeaturePerEnvironment));
        public static readonly ModelKey SmartAdjustments = new ModelKey("sma", nameof(SmartAdjustments));
        public static readonly ModelKey SmartAdjustmentTitle = new ModelKey("smat", nameof(SmartAdjustmentTitle));
        public static readonly ModelKey Favorites = new ModelKey("f", nameof(Favorites));
        public static readonly ModelKey FavoriteId = new ModelKey("fi", nameof(FavoriteId));
        public static readonly ModelKey FavoriteName = new ModelKey("fn", nameof(FavoriteName));
        public static readonly ModelKey FavoriteProgramIndex = new ModelKey("fpi", nameof(FavoriteProgramIndex));
        public static readonly ModelKey FavoriteIsSelected = new ModelKey("fis", nameof(FavoriteIsSelected));
        public static readonly ModelKey MixInStateIndex0 = new ModelKey("mis0", nameof(MixInStateIndex0));
        public static readonly ModelKey MixInStateIndex1 = new ModelKey("mis1", nameof(MixInStateIndex1));
        public static readonly ModelKey InCall = new ModelKey("ic", nameof(InCall));
        public static readonly ModelKey Brand = new ModelKey("br", nameof(Brand));
        public static readonly ModelKey DisconnectWhenGoingToBackground = new ModelKey("dwgtb", nameof(DisconnectWhenGoingToBackground));
        public static readonly ModelKey DeviceIsVisible = new ModelKey("div", nameof(DeviceIsVisible));

        /// <summary>
        /// Protected, so keys come only from these static fields or from subclasses. Both lookups
        /// scan only the public static fields typed ModelKey.
        /// </summary>
        protected ModelKey(string rawValue, string displayValue) : base (rawValue, displayValue)
        {
        }

        /// <summary>
        /// Takes every runtime field of ModelKey, keeps the public static ones typed ModelKey, and
        /// matches the field name case-sensitively. For example, "Bass" returns the Bass key, while
        /// "bass" or "b" returns null.
        /// </summary>
        public static ModelKey MapName(string name)
        {
            var field = typeof(ModelKey).GetRuntimeFields()
                .Where(f => f.FieldType == typeof(ModelKey) && f.IsPublic && f.IsStatic && f.Name.Equals(name, StringComparison.Ordinal))
                .FirstOrDefault();

            // field is null when no name matched, so the null-conditional returns null instead of
            // throwing. GetValue(null) works because the fields are static.
            return field?.GetValue(null) as ModelKey;
        }

        /// <summary>
        /// Uses the same field filter but reads each value and compares its RawValue ordinally. For
        /// example, "b" returns Bass and "B" returns null. A null argument makes Equals false for
        /// every key, so the result is null. Every call repeats the reflection scan over all
        /// fields, so frequent callers pay that cost each time.
        /// </summary>
        public static ModelKey MapRaw(string raw)
        {
            return typeof(ModelKey).GetRuntimeFields()
                .Where(f => f.FieldType == typeof(ModelKey) && f.IsPublic && f.IsStatic)
                .Select((f) => f.GetValue(null) as ModelKey)
                .Where(mk => mk.RawValue.Equals(raw, StringComparison.Ordinal))
                .FirstOrDefault();
        }
    }
}
