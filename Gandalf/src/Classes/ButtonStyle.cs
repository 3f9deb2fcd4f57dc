using System;

namespace Gandalf.Classes
{
    /// <summary>
    /// Colour set for button states, picked by theme name: "light" in any case gets the brand
    /// colours, any other name gets element colours.
    /// </summary>
    public class ButtonStyle
    {
        public ButtonStyle(String name, IAppTheme theme)
        {
            if (theme == null)
            {
                throw new ArgumentNullException(nameof(theme));
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // ToLower uses the current culture, so some locales may not match "light".
            if (name.ToLower() == SystemName)
            {
                NormalColor = theme.BrandAlternate;
                SelectedColor = theme.BrandAlternate;
                PressedColor = theme.Brand.WithAlpha(0.5f);
                // Both branches disable with Element at 30% alpha.
                DisabledColor = theme.Element.WithAlpha(0.3f);
                DisabledSelectedColor = theme.Element;
            }
            else
            {
                NormalColor = theme.Element;
                PressedColor = theme.ElementContrast;
                SelectedColor = theme.Element;
                DisabledColor = theme.Element.WithAlpha(0.3f);
                DisabledSelectedColor = theme.SliderTrack;
            }
        }

        /// <summary>
        /// Gets the desired FontStyle of the Button. 
        /// </summary>
        public FontStyle FontStyle { get; private set; }

        /// <summary>
        /// Gets the background color of the ButtonView when in default state.
        /// </summary>
        public GNColor NormalColor { get; private set; }

        /// <summary>
        /// Gets the background color of the ButtonView when in Selected state.
        /// </summary>
        public GNColor SelectedColor { get; private set; }

        /// <summary>
        /// Gets the background color of the ButtonView when in Pressed state.
        /// </summary>
        public GNColor PressedColor { get; private set; }

        /// <summary>
        /// Gets the background color of the ButtonView when in Disabled state.
        /// </summary>
        public GNColor DisabledColor { get; private set; }

        /// <summary>
        /// Gets the background color of the ButtonView when in DisabledSelected state.
        /// </summary>
        public GNColor DisabledSelectedColor { get; private set; }

        private const string SystemName = "light";
    }
}
