/*
 * Final entry-flow screen: on init it adds one centered end-flow button and turns on the
 * connection check mark, and it shows wizard step 3 under a fixed thanks header.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowDoneViewModel : EntryFlowProgressBaseViewModel
    {
        #region EntryFlowViewModel overriden methods

        protected override void OnInit()
        {
            Buttons.Add(CreateEndEntryFlowButton(Alignment.Center));
            SetupDoneState();
        }

        #endregion

        /// <summary>
        /// Each read builds a new upper-cased, centered thanks label.
        /// </summary>
        public LabelViewModel TitleLabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCConnectingHeaderThanks").ToUpper(),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
                };
            }
        }

        protected override void SetupHeaderAndFooter()
        {
            // Header
            HeaderTitle = new StringsIds("GCTitle");

            // Footer
            WizardStatus.CurrentStep = 3;
        }

        private void SetupDoneState()
        {
            // Only the check mark is set here; the Success flag on the connection view is left as
            // it is.
            connectionViewModel.EnableCheckMark = true;   
        }
    }
}
