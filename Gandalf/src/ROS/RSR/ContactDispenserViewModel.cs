/*
 * Builds the page that tells the user to contact their dispenser. Its alert elements depend on the
 * flags in StateData.PreflightResult. The footer offers a cancel button that asks for confirmation
 * and a centered close button. The close button closes toward StateData.Launcher and reports a
 * finished fitting request under the name from LeaveView. The wizard status bar is hidden on this
 * page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS.RSR
{
    [NavigationFlow(false)]
    public class ContactDispenserViewModel : RsrPageViewModel
    {
        public ContactDispenserViewModel()
            : base()
        {
            Footer.AddButton(CreateRsrCancelButtonWithConfirmation());            
            // The close command's second delegate always returns true, so the button is never
            // disabled.
            Footer.AddButton(CreateButton(new SimplePageButtonCommand(pageViewModel =>
            {
                Close(StateData.Launcher);
                // Tracking runs after Close, using the fixed view name from LeaveView as the event
                // detail.
                Tracker.RSREvent().FittingRequestFinished("Leave", LeaveView());
            }, pageViewModel => true), new LabelViewModel { Text = new StringsIds("ROSNewRSRButtonClose"), FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter }, type: ToolbarButtonType.Standard
            , alignment: Alignment.Center));

            WizardStatusViewModel.ShowView = false;
            
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {
            // The subtitle is placed between two caption headers built from an empty StringsIds.
            var pages = new List<PageElementViewModel>
            {
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("ROSNewRSRContactDispenserLabelSubtitle")),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds())
            };

            // PreflightResult is a flags value, so both alerts can appear: HearingHasChanged |
            // HearingAidsDoNotFit gives three headers plus two alerts, five elements in all.
            if (StateData.PreflightResult.HasFlag(RSRPreflightResult.HearingHasChanged))
            {
                pages.Add(ContactDispenserAlertViewModel.CreateHearingProblemViewModel());
            }

            // Either device flag, or both together, adds only one device alert.
            if (StateData.PreflightResult.HasFlag(RSRPreflightResult.HearingAidsAreFaulty) ||
                StateData.PreflightResult.HasFlag(RSRPreflightResult.HearingAidsDoNotFit))
            {
                pages.Add(ContactDispenserAlertViewModel.CreateDeviceProblemViewModel());
            }

            return Task.FromResult(pages.ToArray());
        }

        /// <summary>
        /// This name is passed to the tracker when the user leaves through the close button.
        /// </summary>
        protected override string LeaveView()
        {
            return "ContactDispenserWithProblem";
        }

        IEnumerable<PageElementViewModel> CreateElement(StringsIds title, StringsIds text, string imageName)
        {
            yield return ImagePageElementViewModel.CreateWithImage(imageName, SharedThemeManager.LightTheme.Brand, ViewContentMode.Center);
            yield return MessagePageElementViewModel.CreateCaptionHeaderWithText(title);
            yield return MessagePageElementViewModel.CreateDefaultWithText(text);
        }
    }
}
