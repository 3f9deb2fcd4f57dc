/*
 * A button model that adds toolbar placement: alignment, button type and icon alignment.
 */
namespace Gandalf.ViewModels.Common
{
    public class ToolbarButtonViewModel : ButtonViewModel
    {
        public Alignment HorizontalAlignment { get; set; }
        public ToolbarButtonType ButtonType { get; set; }
        public Alignment IconHorizontalAlignment { get; set; }
    }
}
