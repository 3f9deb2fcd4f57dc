/*
 * Defines three sets of named integer codes on OpenEnum: action codes, program types and feature
 * types. Each value pairs a raw integer with a display string. ActionCode maps a raw integer back
 * to its instance by testing each known code in turn. ProgramType derives a type from a program's
 * manual, auto and device flags.
 */
namespace Gandalf.Wearables {
    public class ActionCode : OpenEnum<int>
    {
        public static readonly ActionCode RequestModel = new ActionCode(0, nameof(RequestModel));
        public static readonly ActionCode ResetAdvancedFeatures = new ActionCode(1, nameof(ResetAdvancedFeatures));
        public static readonly ActionCode BeginLogging = new ActionCode(2, nameof(BeginLogging));
        public static readonly ActionCode EndLogging = new ActionCode(3, nameof(EndLogging));
        public static readonly ActionCode FetchLog = new ActionCode(4, nameof(FetchLog));
        public static readonly ActionCode CloseDown = new ActionCode(5, nameof(CloseDown));
        public static readonly ActionCode FlushLog = new ActionCode(6, nameof(FlushLog));

        /// <summary>
        /// The constructor is protected, so outside code can't create codes; new values come only
        /// from static fields here or in subclasses.
        /// </summary>
        protected ActionCode(int rawValue, string displayValue) : base (rawValue, displayValue)
        {
        }
     
        /// <summary>
        /// Compares against each code in order. Any value outside 0 to 6, such as 7 or -1, returns
        /// null, so callers must check for null.
        /// </summary>
        public static ActionCode ActionCodeFromRawValue(int rawValue)
        {
            if (rawValue == RequestModel.RawValue) {
                return RequestModel;
            } else if (rawValue == ResetAdvancedFeatures.RawValue) {
                return ResetAdvancedFeatures;
            } else if (rawValue == BeginLogging.RawValue) {
                return BeginLogging;
            } else if (rawValue == EndLogging.RawValue) {
                return EndLogging;
            } else if (rawValue == FetchLog.RawValue) {
                return FetchLog;
            } else if (rawValue == CloseDown.RawValue) {
                return CloseDown;
            } else if (rawValue == FlushLog.RawValue) {
                return FlushLog;
            } else {
                return null;
            }
        }
    }

    public class ProgramType : OpenEnum<int> {
        public static readonly ProgramType Manual            = new ProgramType(0, "ProgramTypeManual");
        public static readonly ProgramType Streamer          = new ProgramType(1, "ProgramTypeStreamer");
        public static readonly ProgramType Auto              = new ProgramType(2, "ProgramTypeAuto");
        public static readonly ProgramType AutoWithoutStreamer = new ProgramType(3, "ProgramTypeAutoWithoutStreamer");
        public static readonly ProgramType Favorite          = new ProgramType(4, "ProgramTypeFavorite");
        
        protected ProgramType(int rawValue, string displayValue) : base (rawValue, displayValue){}

        /// <summary>
        /// The checks run in order and manual wins over the other flags. For example, HasDevice
        /// true with IsAutoProgram false gives Streamer, both true gives Auto, and auto without a
        /// device gives AutoWithoutStreamer. A program that is neither manual nor auto and has no
        /// device returns null. Favorite is never returned here. A null program throws.
        /// </summary>
        public static ProgramType TypeFromProgram(Model.IProgram program)
        {
            if (program.IsManualProgram)
            {
                return Manual;
            }

            if (program.HasDevice && !program.IsAutoProgram)
            {
                return Streamer;
            }

            if (program.IsAutoProgram && program.HasDevice)
            {
                return Auto;
            }

            if (program.IsAutoProgram && !program.HasDevice)
            {
                return AutoWithoutStreamer;
            }

            return null;
        }

    }

    /// <summary>
    /// Raw values again start at 0. As with ProgramType, display strings carry a type prefix
    /// instead of the bare member name that ActionCode uses.
    /// </summary>
    public class FeatureType : OpenEnum<int> {
        public static readonly FeatureType Speech = new FeatureType(0, "FeatureTypeSpeech");
        public static readonly FeatureType Noise = new FeatureType(1, "FeatureTypeNoise");
        public static readonly FeatureType Wind = new FeatureType(2, "FeatureTypeWind");

        protected FeatureType(int rawValue, string displayValue) : base (rawValue, displayValue){}
    }
}
