/*
 * Describes one hearing-instrument marker on the map: its title, icon, position, time and whether
 * it is selected. The style and colour properties have no backing field and read the light theme
 * on every access. One colour set serves the normal look and one the selected look.
 */
using System;
using Gandalf.Classes;

using Plugin.Geolocator.Abstractions;

namespace Gandalf.ViewModels.Finder
{
    public class HiAnnotationModel
    {

        public StringsIds Title { get; set; }
        public FontStyle TitleFontStyle { get => SharedThemeManager.LightTheme.FontStyles.Button1; }

        public string Icon { get; set; }
        public Position Location { get; set; }

        public DateTime PastTime { get; set; }

        public bool IsSelected { get; set; }

        // Text/Icon color of Selected/Deselected Pins


        public GNColor IconTextColor { get => SharedThemeManager.LightTheme.Element; }
        public GNColor BorderColor { get => SharedThemeManager.LightTheme.Divider; }
        public GNColor BackgroundColor { get => SharedThemeManager.LightTheme.BackgroundDialog; }

        /// <summary>
        /// A selected pin uses the theme background for both the icon/text and the border, over a
        /// fill in the brand colour.
        /// </summary>
        public GNColor SelectedIconTextColor { get => SharedThemeManager.LightTheme.Background; }
        public GNColor SelectedBorderColor { get => SharedThemeManager.LightTheme.Background; }
        public GNColor SelectedBackgroundColor { get => SharedThemeManager.LightTheme.Brand; }
    }
}
