/*
 * Slider settings item with side labels, a current value, and min, max and increment bounds, plus
 * an async write of a new value.
 */
using System.Threading.Tasks;
using Gandalf.Classes;

namespace Gandalf.ViewModels.SettingsItem
{
    public interface ISliderSettings : IHeaderSettingsItem
    {
        StringsIds SliderLeftText { get; }

        StringsIds SliderRightText { get; }

        int SliderValue { get; set; }

        int SliderMinValue { get; }

        int SliderMaxValue { get; }

        int SliderIncrement { get; }

        Task<bool> WriteSliderValue(int value);
    }
}
