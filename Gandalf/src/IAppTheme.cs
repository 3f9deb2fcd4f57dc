/*
 * Exposes a theme as read-only properties: twenty GNColor roles plus font, page and button style
 * objects.
 */
using Gandalf.Classes;

namespace Gandalf
{
    public interface IAppTheme
    {
        #region Brands

        GNColor TitleText { get; }
        GNColor Brand { get; }
        GNColor BrandAlternate { get; }
        GNColor Alert { get; }
        GNColor Element { get; }
        GNColor ElementContrast { get; }
        GNColor Background { get; }
        GNColor Background2 { get; }
        GNColor Background3 { get; }
        GNColor Divider { get; }
        GNColor DividerSubtle { get; }
        GNColor SliderTrack { get; }
        GNColor ElementDialog { get; }
        GNColor BackgroundDialog { get; }
        GNColor BackgroundDialog2 { get; }
        GNColor BackgroundDialog3 { get; }
        GNColor SliderStreamer { get; }
        GNColor Transparent { get; }
        GNColor Success { get; }
        GNColor Mellow { get; }

        /// <summary>
        /// Every member is get-only, so a theme cannot be changed through this interface.
        /// </summary>
        IFontStyles FontStyles { get; }

        PageStyle PageStyle { get; }

        ButtonStyle ButtonStyle { get; }

        #endregion
    }
}
