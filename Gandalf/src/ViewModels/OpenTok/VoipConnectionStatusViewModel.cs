/*
 * Pop-up view model whose only addition is a public default dismiss delay constant.
 */
using Gandalf.ViewModels.Common.Reconnect;

namespace Gandalf.ViewModels.OpenTok
{
    public class VoipConnectionStatusViewModel : PopUpViewModel
    {
        public const float DismissDelayIntervalDefaultValue = 1.2f;

        public VoipConnectionStatusViewModel()
        {
        }
    }
}
