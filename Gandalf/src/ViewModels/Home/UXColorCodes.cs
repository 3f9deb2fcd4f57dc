/*
 * Maps a mix-in state to a dark-theme colour; both methods ignore the state and return one fixed
 * colour each.
 */
using Gandalf.Classes;
using Model;

namespace Gandalf.ViewModels.Home
{
    public class UXColorCodes
    {
        public static Gandalf.GNColor FromMixInTypeBrand(HIMixInState state)
        {
            return SharedThemeManager.DarkTheme.Brand;
        }

        public static Gandalf.GNColor FromMixInType(HIMixInState state)
        {
            return SharedThemeManager.DarkTheme.SliderStreamer;
        }
    }
}
