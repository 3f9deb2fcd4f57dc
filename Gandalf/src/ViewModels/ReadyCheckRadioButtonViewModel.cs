using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.EntryFlow.Elements;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// Radio button view model for prepare to pair/replace checks
    /// </summary>
    public class ReadyCheckRadioButtonViewModel : RadioButtonElementViewModel
    {
        /// <summary>
        /// Holds the caption shown beside the radio state. Each setter call raises a change
        /// notification.
        /// </summary>
        private LabelViewModel text;

        /// <summary>
        /// Text of the label
        /// </summary>
        public LabelViewModel Text
        {
            get { return text; }
            set { text = value; RaisePropertyChanged(() => Text); }
        }
    }
}
