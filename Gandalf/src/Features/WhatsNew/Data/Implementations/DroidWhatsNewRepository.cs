/*
 * Points the shared What's New repository at the "Resources.Droid.whats_new.json" name and hands
 * the persistence manager to the base class.
 */
using Gandalf.Features.WhatsNew.Data;
using Persistence;

namespace Gandalf.Features.WhatsNew.Data.Implementations
{
    public class DroidWhatsNewRepository : BaseWhatsNewRepository
    {
        protected override string WhatsNewJsonFile { get { return "Resources.Droid.whats_new.json"; } }

        public DroidWhatsNewRepository(IPersistenceManager persistenceManager)
        : base(persistenceManager)
        {
        }
    }
}
