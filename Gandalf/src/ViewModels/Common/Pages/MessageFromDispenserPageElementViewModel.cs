/*
 * Page element holding a message label and its background color.
 */
namespace Gandalf.ViewModels.Common.Pages
{
    public class MessageFromDispenserPageElementViewModel : PageElementViewModel
    {
        public LabelViewModel Message { get; set; }
        public GNColor BackgroundColor { get; set; }
    }
}
