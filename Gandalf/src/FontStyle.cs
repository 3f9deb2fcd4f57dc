namespace Gandalf
{
    /// <summary>
    /// Contains all necessary properties to use when assigning styles to text
    /// </summary>
    public struct FontStyle
    {
        #region FontWeights
        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-UltraLight'
        /// </summary>
        public const string FontWeightUltraLight = "UltraLight";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-Thin'
        /// </summary>
        public const string FontWeightThin = "Thin";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-Light'
        /// </summary>
        public const string FontWeightLight = "Light";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV'
        /// </summary>
        public const string FontWeightRegular = "";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV'
        /// </summary>
        public const string FontWeightMedium = "";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-Italic'. Same as FontAttributes.Italic
        /// </summary>
        public const string FontWeightItalic = "Italic";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-Bold'. Same as FontAttributes.Bold
        /// </summary>
        public const string FontWeightBold = "Bold";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-Black'
        /// </summary>
        public const string FontWeightBlack = "Black";

        /// <summary>
        /// Suffix to use together with font name: example 'NeueLightIntelOV-Heavy'
        /// </summary>
        public const string FontWeightHeavy = "Heavy";
        #endregion FontWeights

        /// <summary>
        /// Get or sets the base part of the name of the font to use, e.g 'NeueLightIntelOV'.
        /// The weight is a suffix to add to the name, e.g. for the light font NeueLightIntelOV-Light 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Returns the combination of font and weight, e.g. 'NeueLightIntelOV-Light'
        /// </summary>
        public string FullName
        {
            get
            {
                // The Regular and Medium weights are empty strings, so they give just the base
                // name. A null Name gives null whatever the Weight is.
                if (Name != null && !string.IsNullOrWhiteSpace(Weight))
                {
                    // For example, Name "Font" with Weight "Light" gives "Font-Light".
                    return Name + "-" + Weight;
                }
                else
                {
                    // When Weight is null, empty or whitespace, only the base name is returned. No
                    // trailing hyphen is added, so the Regular and Medium weights map to the plain
                    // font.
                    return Name;
                }
            }
        }
        /// <summary>
        /// Gets or sets the size of the font
        /// </summary>
        public float Size { get; set; }
        /// <summary>
        /// Gets or sets the weight of the font. 
        /// </summary>
        public string Weight { get; set; }
        /// <summary>
        /// Gets or sets the tracking value of the font (Spacing between characters in em's).
        /// </summary>
        public float? Tracking { get; set; }
        /// <summary>
        /// When analogue in Apple, tracking is replaced by kern as it is easier then to use across platforms
        /// We have kept tracking as it for some, not logical, reason in Apple is still the way to go.
        /// </summary>
        public float Kerning { get { return Size * (Tracking ?? 0f) / 1000f; } }
        /// <summary>
        /// Gets or sets the alignment of the text
        /// </summary>
        public Alignment HorizontalAlignment { get; set; }
        /// <summary>
        /// Gets or sets the text color
        /// </summary>
        public GNColor TextColor { get; set; }
        /// <summary>
        /// Gets or sets the color of the button in normal state
        /// </summary>
        public GNColor NormalColor { get; set; }
        /// <summary>
        /// Gets or sets the color of the button in selected state
        /// </summary>
        public GNColor SelectedColor { get; set; }
        /// <summary>
        /// Gets or sets the color of the button in disabled state
        /// </summary>
        public GNColor DisabledColor { get; set; }

        /// <summary>
        /// Gets or sets the text transform. Makes all text uppercase. Available on iOS and Android. Default value is false. See http://developer.apple.com/library/ios/#documentation/StringsTextFonts/Conceptual/CoreText_Programming/LayoutOperations/LayoutOperations.html for details on Apple's text transform.
        /// </summary>
        public bool ForceToUpperCase { get; set; }
        #region LineSpacing
        /// <summary>
        /// https://developer.android.com/reference/android/text/style/LineHeightSpan.html
        /// Unit of linespacing 
        /// </summary>
        public LineSpaceUnit LineSpaceUnit { get; set; }
        /// <summary>
        /// Linespace
        /// </summary>
        public float LineSpace { get; set; }
        /// <summary>
        /// From https://developer.android.com/reference/android/text/style/ParagraphStyle.html
        /// The value indicating the indent, in pixels, that is applied 
        /// to the first line of the text (its first line head indentation)
        /// </summary>
        public float FirstLineHeadIndent { get; set; }
        /// <summary>
        /// From https://developer.android.com/reference/android/text/style/ParagraphStyle.html
        ///
        /// The value indicating the indent in pixels 
        /// that is applied to second plus lines of the text
        /// (the remaining lines not affected by 
        /// first line head indentation, often called there "hanging indent")
        /// </summary>
        public float HangingHeadIndent { get; set; }
        /// <summary>
        /// From https://developer.android.com/reference/android/text/style/ParagraphStyle.html
        ///
        /// The value indicating the indent in pixels 
        /// which is applied to the right side of the text 
        /// (or left in case of RTL text, as defined by 
        /// bidirectional Unicode algorithm) - all lines
        /// </summary>
        public float TailIndent { get; set; }
        #endregion LineSpacing
    }
}
