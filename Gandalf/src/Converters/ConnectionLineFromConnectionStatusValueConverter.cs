/*
 * Binding converter that turns a ConnectionStatus into the icon drawn on the connection line. A
 * succeeded connection gets a solid horizontal line in the theme's element color. A connection in
 * progress gets a small indeterminate progress icon in the brand color. Failed, connecting and any
 * other status all get a dotted line in the brand color. Each call returns a new IconViewModel.
 */
namespace Gandalf.Converters
{
    using System;
    using System.Globalization;
    using MvvmCross.Platform.Converters;
    using ConnectionProgress;
    using static ConnectionProgress.ConnectionStatus;

    /// <summary>
    /// Defines an <see cref="ConnectionLineFromConnectionStatusValueConverter"/>.
    /// </summary>
    public class ConnectionLineFromConnectionStatusValueConverter : MvxValueConverter<ConnectionStatus, ViewModels.Common.IconViewModel>
    {
        /// <inheritdoc/>
        protected override ViewModels.Common.IconViewModel Convert(ConnectionStatus status, Type targetType, object parameter, CultureInfo culture)
        {
            switch (status)
            {
                // This is the only case that uses the solid line and the element color.
                case ConnectionSucceeded:
                    return new ViewModels.Common.IconViewModel { IconName = "con_line_horizontal", NormalColor = SharedThemeManager.LightTheme.Element };
                case ConnectionProgress:
                    // IsIndeterminate is set only here, so the progress icon animates without a
                    // fixed value.
                    return new ViewModels.Common.IconViewModel { IconName = "progress_small", NormalColor = SharedThemeManager.LightTheme.Brand, IsIndeterminate = true };
                case ConnectionFailed:
                    return new ViewModels.Common.IconViewModel { IconName = "con_line_horizontal_dotted", NormalColor = SharedThemeManager.LightTheme.Brand };
                case Connecting:
                    return new ViewModels.Common.IconViewModel { IconName = "con_line_horizontal_dotted", NormalColor = SharedThemeManager.LightTheme.Brand };

                // Any status not listed above is shown the same way as a failed or connecting one.
                default:
                    return new ViewModels.Common.IconViewModel { IconName = "con_line_horizontal_dotted", NormalColor = SharedThemeManager.LightTheme.Brand };
            }
        }
    }
}
