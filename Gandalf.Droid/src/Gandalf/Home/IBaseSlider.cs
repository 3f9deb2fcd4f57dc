/*
 * Declares an empty marker interface that slider controls implement.
 */
using Gandalf.ViewModels.Home;

namespace Gandalf.Home
{
    public interface IBaseSlider
    {
    }
}
