/*
 * Common base for section bodies; it adds nothing beyond the inherited expand flag.
 */
using Gandalf.Utils;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Favorites
{
    public class SectionContentViewModel : SectionElementViewModel
    {
    }
}
