/*
 * Makes a view model's colors follow a chosen color style. The ColorStyle setter calls the
 * subclass's SetupColors only when the style really changes, and Theme looks up the matching theme
 * on each read.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    public abstract class ThemedMvxViewModel : GNViewModel
    {
        private ColorStyles _colorStyle = ColorStyles.Undefined;

        internal abstract void SetupColors();

        public ColorStyles ColorStyle
        {
            get { return _colorStyle; }
            set
            {
                if (SetProperty(ref _colorStyle, value))
                {
                    SetupColors();
                }
            }
        }

        internal IAppTheme Theme
        {
            get { return SharedThemeManager.GetTheme(ColorStyle); }
        }
    }
}
