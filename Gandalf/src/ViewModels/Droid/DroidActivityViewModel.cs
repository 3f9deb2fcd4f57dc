/*
 * Decides whether an Android activity hosting a page should allow back navigation and closing, by
 * checking the button lists in the page's header, wizard status and footer. CanGoBack and CanClose
 * find buttons through FindButton by exact icon name, so a button counts only if its icon is set
 * and its name matches one of three fixed icon strings. A null page allows both.
 */
using System.Linq;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.Droid
{
    public class DroidActivityViewModel : MvxViewModel
    {
        public DroidActivityViewModel() 
        {
        }

        /// <summary>
        /// Returns true when a back-arrow icon is in the header or wizard list, or a previous-arrow
        /// icon is in the footer. If both a header and a wizard status exist, the wizard list's
        /// result replaces the header's, so a back button in the header alone then gives false.
        /// </summary>
        public bool CanGoBack(PageViewModelBase viewModel)
        {
            if (viewModel == null)
                return true;

            bool containsBackButton = false;
            bool containsPreviousButton = false;

            if (viewModel.Header != null)
                containsBackButton = ContainsBackButton(viewModel.Header.ButtonList);

            if (viewModel.WizardStatusViewModel != null)
                containsBackButton = ContainsBackButton(viewModel.WizardStatusViewModel.ButtonList);

            if (viewModel.Footer != null)
                containsPreviousButton = ContainsPreviousButton(viewModel.Footer.ButtonList);                

            return containsBackButton || containsPreviousButton;
        }

        /// <summary>
        /// The header takes precedence: when a header exists, its list decides the result and the
        /// wizard status list is never checked.
        /// </summary>
        public bool CanClose(PageViewModelBase viewModel)
        {
            if (viewModel == null)
                return true;
            if (viewModel.Header != null)
                return ContainsCloseButton(viewModel.Header.ButtonList);
            if (viewModel.WizardStatusViewModel != null)
                return ContainsCloseButton(viewModel.WizardStatusViewModel.ButtonList);
            return false;
        }

        private bool ContainsCloseButton(System.Collections.Generic.IEnumerable<ToolbarButtonViewModel> buttonList)
        {
            var button = FindButton(buttonList, "icon_close_m");
            return button != null;
        }

        private bool ContainsBackButton(System.Collections.Generic.IEnumerable<ToolbarButtonViewModel> buttonList)
        {
            var button = FindButton(buttonList, "icon_arrow_back_m");
            return button != null;
        }

        private bool ContainsPreviousButton(System.Collections.Generic.IEnumerable<ToolbarButtonViewModel> buttonList)
        {
            var button = FindButton(buttonList, "icon_arrow_left_circle_s");
            return button != null;
        }


        private ButtonViewModel FindButton(System.Collections.Generic.IEnumerable<ToolbarButtonViewModel> buttonList, string iconName)
        {
            // Buttons without an Icon are skipped rather than throwing; a null list makes
            // FirstOrDefault throw ArgumentNullException.
            return buttonList.FirstOrDefault(x => x.Icon != null && x.Icon.IconName == iconName);
        }
    }
}
