/*
 * Registers the What's New use cases in the MvvmCross container as lazily built singletons. Each
 * is constructed on first resolution, with its constructor dependencies resolved by IocConstruct.
 */
using Gandalf.Classes;
using Persistence;

namespace Gandalf
{
    public static class WhatsNewFeature
    {
        public static void Setup()
        {
            SetupData();
            SetupDomain();
        }

        private static void SetupDomain()
        {
            MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<IGetWhatsNewUseCase>(
                () => MvvmCross.Platform.Mvx.IocConstruct<GetWhatsNewUseCase>());
            MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<IRegisterShownWhatsNewScreenUseCase>(
                () => MvvmCross.Platform.Mvx.IocConstruct<RegisterShownWhatsNewScreenUseCase>());
        }

        private static void SetupData()
        {
        }
    }
}
