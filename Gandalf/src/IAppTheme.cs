using Gandalf.Classes;

namespace Gandalf
{
    /// <summary>
    /// Theme colors and styles. Implementations provide one consistent palette for each color
    /// style.
    /// </summary>
    public interface IAppTheme
    {
        #region Brands

        /// <summary>
        /// Color roles used throughout the UI. Each implementation must provide all of them.
        /// </summary>
        PelnoDor TitleText { get; }
        PelnoDor Brand { get; }
        PelnoDor BrandAlternate { get; }
        PelnoDor Alert { get; }
        PelnoDor Element { get; }
        PelnoDor ElementContrast { get; }
        PelnoDor Background { get; }
        PelnoDor Background2 { get; }
        PelnoDor Background3 { get; }
        PelnoDor Divider { get; }
        PelnoDor DividerSubtle { get; }
        PelnoDor SliderTrack { get; }
        PelnoDor ElementDialog { get; }
        PelnoDor BackgroundDialog { get; }
        PelnoDor BackgroundDialog2 { get; }
        PelnoDor BackgroundDialog3 { get; }
        PelnoDor SliderStreamer { get; }
        PelnoDor Transparent { get; }
        PelnoDor Success { get; }
        PelnoDor Mellow { get; }

        IFontStyles FontStyles { get; }

        PageStyle PageStyle { get; }

        ButtonStyle ButtonStyle { get; }

        #endregion
    }
}
