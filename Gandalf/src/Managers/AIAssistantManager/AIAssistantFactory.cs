/*
 * Registers the assistant services in the MvvmCross container through a fluent builder whose
 * enabled flag, fixed at Create, decides what gets registered. When disabled, the plain
 * AIAssistantManager takes the place of the requested manager type, and the command manager,
 * controller and shortcut managers are skipped.
 */
using MvvmCross.Platform;

namespace Gandalf.Managers.AIAssistantManager
{
    public class AIAssistantFactory
    {
        protected bool _enabled;

        private AIAssistantFactory()
        { }

        public static AIAssistantFactory Create(bool enabled)
        {
            return new AIAssistantFactory()
            {
                _enabled = enabled
            };
        }

        private IAIAssistantManager CreateInstance<TAIAssistantManager>() where TAIAssistantManager : class, IAIAssistantManager => Mvx.IocConstruct<TAIAssistantManager>();

        public AIAssistantFactory RegisterIAIAssistantManager<TAIAssistantManager>() where TAIAssistantManager : class, IAIAssistantManager
        {
            // The manager is registered before the command manager and controller are constructed,
            // since the controller's constructor takes both.
            Mvx.RegisterSingleton(_enabled ? CreateInstance<TAIAssistantManager>() : CreateInstance<AIAssistantManager>());
            if (_enabled)
            {
                Mvx.ConstructAndRegisterSingleton<IAIAssistantCommandManager, AIAssistantCommandManager>();
                Mvx.ConstructAndRegisterSingleton<IAIAssistantController, AIAssistantController>();
            }

            return this;
        }

        public AIAssistantFactory RegisterIAIShortcutManager<TAIShortcutManager>() where TAIShortcutManager : class, IAIShortcutManager
        {
            if (_enabled)
            {
                Mvx.ConstructAndRegisterSingleton<IAIShortcutManager, TAIShortcutManager>();
            }
            return this;
        }

        public AIAssistantFactory RegisterIAIShortcutManager<TAIShortcutManager, TPlatform>() where TAIShortcutManager : class, IAIShortcutManager where TPlatform : class, IAIShortcutManager
        {
            if (_enabled)
            {
                RegisterIAIShortcutManager<TAIShortcutManager>();
                // Exposes the already registered shortcut manager under TPlatform as well; the as
                // cast yields null if that instance is not a TPlatform.
                Mvx.LazyConstructAndRegisterSingleton(() => (Mvx.GetSingleton<IAIShortcutManager>() as TPlatform));
            }
            return this;
        }
    }
}
