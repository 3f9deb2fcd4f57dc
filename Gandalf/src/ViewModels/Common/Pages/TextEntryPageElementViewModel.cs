/*
 * Text entry element whose constructors forward to the shared text entry base without template
 * text.
 */
using Gandalf.Classes;

namespace Gandalf.ViewModels.Common.Pages
{
    public class TextEntryPageElementViewModel : BaseTextEntryPageElementViewModel
    {
        public TextEntryPageElementViewModel()
        {
        }

        public TextEntryPageElementViewModel(StringsIds text)
            : base(text)
        {
        }
    }
}
