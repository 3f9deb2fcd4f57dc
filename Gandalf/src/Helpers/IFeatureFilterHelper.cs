/*
 * Declares a test of whether a nudge information item is featured.
 */
using Gandalf.Nudging;

namespace Gandalf.Helpers
{
    public interface IFeatureFilterHelper
    {
        bool IsItemFeatured(NudgeInformation item);
    }
}
