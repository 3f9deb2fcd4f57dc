/*
 * Records that the What's New screen was shown for the running app version. It passes
 * AppInfo.AppVersion to the repository, which stores a per-version user setting and updates its
 * cached list.
 */
namespace Gandalf
{
    public class RegisterShownWhatsNewScreenUseCase : IRegisterShownWhatsNewScreenUseCase
    {
        private readonly IWhatsNewRepository WhatsNewRepository;
        private readonly Classes.IAppInfo AppInfo;

        public RegisterShownWhatsNewScreenUseCase(IWhatsNewRepository whatsNewRepository, Classes.IAppInfo appInfo)
        {
            WhatsNewRepository = whatsNewRepository;
            AppInfo = appInfo;
        }

        public void Execute()
        {
            WhatsNewRepository.AddWhatsNewVersion(AppInfo.AppVersion);
        }
    }
}
