/*
 * Same as the Droid repository, but names "Resources.iOS.whats_new.json" and passes the
 * persistence manager on to the base class.
 */
using Gandalf.Features.WhatsNew.Data;
using Persistence;

namespace Gandalf.Features.WhatsNew.Data.Implementations
{
    public class iOSWhatsNewRepository : BaseWhatsNewRepository
    {
        protected override string WhatsNewJsonFile { get { return "Resources.iOS.whats_new.json"; } }

        public iOSWhatsNewRepository(IPersistenceManager persistenceManager)
        : base(persistenceManager)
        {
        }
    }
}
