using System;

namespace Gandalf.Classes
{
    /// <summary>
    /// Colour and style slots for the whole app, with no defaults; PageStyle and ButtonStyle read
    /// from an already filled theme.
    /// </summary>
    public class AppTheme : IAppTheme
    {
        public PelnoDor TitleText { get; set; }

        public PelnoDor Brand { get; set; }

        public PelnoDor BrandAlternate { get; set; }

        public PelnoDor Alert { get; set; }

        public PelnoDor Element { get; set; }

        public PelnoDor ElementContrast { get; set; }

        public PelnoDor Background { get; set; }

        public PelnoDor Background2 { get; set; }

        public PelnoDor Background3 { get; set; }

        public PelnoDor Divider { get; set; }
        public PelnoDor DividerSubtle { get; set; }
        public PelnoDor SliderTrack { get; set; }

        public PelnoDor ElementDialog { get; set; }
        public PelnoDor BackgroundDialog { get; set; }
        public PelnoDor BackgroundDialog2 { get; set; }
        public PelnoDor BackgroundDialog3 { get; set; }

        public PelnoDor SliderStreamer { get; set; }
        public PelnoDor Transparent { get; set; }

        public PelnoDor Success { get; set; }

        public PelnoDor Mellow { get; set; }

        public IFontStyles FontStyles { get; set; }

        public PageStyle PageStyle { get; set; }

        public ButtonStyle ButtonStyle { get; set; }
    }

    /// <summary>
    /// Page colours taken from a theme; the name is required but does not affect the result.
    /// </summary>
    public class PageStyle
    {
        public PelnoDor BorderColor { get; set; }

        public PelnoDor FillColor { get; set; }

        public PelnoDor PageBackgroundColor { get; set; }

        /// <summary>
        /// Colours are copied from the theme once, so later changes to the theme are not reflected
        /// here.
        /// </summary>
        public PageStyle(String name, IAppTheme theme)
        {
            if (theme == null)
            {
                throw new ArgumentNullException(nameof(theme));
            }
            // An empty or whitespace name throws ArgumentNullException, not ArgumentException.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            PageBackgroundColor = theme.Background;
            FillColor = theme.Background2;
            BorderColor = theme.Divider;
        }
    }
}
