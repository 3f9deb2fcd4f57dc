using MvvmCross.Core.ViewModels;

namespace Gandalf.Managers.CustomBrandManager
{
    /// <summary>
    /// Some instruments have the ability to change color.
    /// This interface include all methodes to controle this.
    /// </summary>
    public interface ICustomBrandManager
    {
        /// <summary>
        /// Used to touch the singleton, so it will be initialized
        /// </summary>
        void UseColors();

        /// <summary>
        /// Colors of instruments that can change color.
        /// </summary>
        void SetColors(CustomColors newColor);

        CustomColors GetColors();
    }
}
