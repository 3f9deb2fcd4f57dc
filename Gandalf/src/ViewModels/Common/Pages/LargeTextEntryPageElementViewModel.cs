/*
 * Large text entry element whose constructors pass the text and optional template string ids
 * straight to the shared text entry base.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class LargeTextEntryPageElementViewModel : BaseTextEntryPageElementViewModel
    {
        public LargeTextEntryPageElementViewModel()
        {}

        public LargeTextEntryPageElementViewModel(StringsIds text)
            : base(text)
        {}

        public LargeTextEntryPageElementViewModel(StringsIds text, StringsIds template)
            : base(text, template)
        {}
    }
}
