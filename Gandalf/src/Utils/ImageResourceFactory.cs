/*
 * Maps a program environment id to one icon path of the first matching program in the program
 * manager's info list. With no matching program, a null size, or a size outside the listed cases,
 * the result is an empty string.
 */
using Gandalf.ViewModels;
using MvvmCross.Platform;
using System.Linq;

namespace Gandalf.Utils
{
    public static class ImageResourceFactory
    {
        public static string ImageFromEnvironmentID(uint envId, IconSize? size)
        {
            // The program manager is resolved from the container on every call, so it must be
            // registered before first use.
            var program = Mvx.GetSingleton<IProgramManager>().GetProgramInfoList.FirstOrDefault(s => s.EnvironmentId == envId);

            if (program == null)
                return string.Empty;

            if (size != null)
                switch (size)
                {
                    case IconSize.Icon:
                        return program.Icon;

                    case IconSize.IconBackground:
                        return program.IconBackground;

                    case IconSize.IconDisabled:
                        return program.IconDisabled;

                    case IconSize.IconLarge:
                        return program.IconLarge;

                    case IconSize.IconMuted:
                        return program.IconMuted;

                    case IconSize.IconSelected:
                        return program.IconSelected;
                    case IconSize.IconLargeSelected:
                        return program.IconLargeSelected;

                    case IconSize.IconSmall:
                        return program.IconSmall;

                    case IconSize.IconVerySmall:
                        return program.IconVerySmall;

                    case IconSize.IconExtraSmall:
                        return program.IconExtraSmall;
                }
            return string.Empty;
        }
    }
}
