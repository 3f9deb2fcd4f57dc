using Gandalf.Classes;

namespace Gandalf.ViewModels.Common
{
    /// <summary>
    /// Label View Model specifically to be used as page header
    /// </summary>
    public class HeaderLabelViewModel : LabelViewModel
    {
        /// <summary>
        /// Title font is applied after the base colours, so it overrides whatever font the base
        /// set.
        /// </summary>
        internal override void SetupColors()
        {
            base.SetupColors();

            FontStyle = Theme.FontStyles.Title;
        }
    }
}
