/*
 * Builds an AuracastManager from the IHearingModel singleton and lists that model as its only
 * dependency. It requests ON_USE initialization.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;

namespace Model.Auracast.Manager
{
    public class AuracastManagerFactory : IManagerFactory, ICreator<object>
    {
        public async Task<object> CreateInstance()
        {
            // Awaits the model singleton before construction. The manager is created
            // synchronously, so Task.FromResult only wraps it.
            var instance = new AuracastManager(await Singleton.Get<IHearingModel>());
            return await Task.FromResult(instance);
        }

        public List<System.Type> Dependencies
        {
            get
            {
                return new List<System.Type>
                {
                    typeof(IHearingModel)
                };
            }
        }

        public ManagerInitializationMode InitializationMode
        {
            get
            {
                return ManagerInitializationMode.ON_USE;
            }
        }
    }
}
