/*
 * A static factory builds the whole row in one step, so callers supply only the message string id
 * and always get the same icon and the light theme's left-aligned caption style.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS
{
    /// <summary>
    /// Error row for the details pages: an alert icon with a caption-styled message.
    /// </summary>
    public class ROSDetailsExceptionViewModel : PageElementViewModel
    {
        public LabelViewModel Message { get; set; }
        public IconViewModel Icon { get; set; }

        /// <summary>
        /// Each call creates a new row with its own label and icon objects. Only the message text
        /// differs between calls.
        /// </summary>
        public static ROSDetailsExceptionViewModel Create(StringsIds message)
        {
            return new ROSDetailsExceptionViewModel
                   {
                       Message = new LabelViewModel
                                 {
                                     FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft, 
                                     Text = message,
                                 },

                       Icon = new IconViewModel
                       {
                           IconName = "con_alert_m",
                           NormalColor = GNColor.Empty
                       }                                
                   };
        }
    }
}
